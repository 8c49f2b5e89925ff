/*
 * Models a tree of named elements. Each element has an element id, a uid, a list of integer tags
 * and the parameters it inherits from CParamsOwner. Every node keeps both a parent link and a
 * child list, and the constructors and private AddChild helpers update both sides together, so
 * tree changes should go through them. LoadFromXml and SaveToXml map the tree to nested Element
 * nodes with Parameters, Tags and Elements sections. Built on this are copying that either keeps
 * ids or drops them, merging of children matched by name, moves within one tree, searches by id or
 * parameter, and id bookkeeping through GetMaxElementId and ValidateElementIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace CADLibKernel
{
    public class CSElement : CParamsOwner
    {
        /// <summary>
        /// Used while loading XML: the child is attached before its name is read, so its name stays
        /// null until LoadFromXml sets it.
        /// </summary>
        private CSElement(CSElement parent = null)
        {
            m_parent = parent;
            if(parent != null)
                parent.m_children.Add(this);
        }
        public CSElement(string strName, CSElement parent = null)
        {
            m_strName = strName;
            m_parent = parent;
            if (parent != null)
                parent.m_children.Add(this);
        }

        /// <summary>
        /// Creates a detached root with an empty name and ids of 0.
        /// </summary>
        public CSElement()
        {
            m_strName = "";
            m_parent = null;
        }
        /// <summary>
        /// Attaches to the parent when one is given. The ids are stored as passed, with no
        /// uniqueness check.
        /// </summary>
        public CSElement(string strName, CSElement parent, int nElementId, int nModelId)
        {
            m_strName = strName;
            m_parent = parent;
            m_nElement = nElementId;
            m_nElementUID = nModelId;
            if (parent != null)
                parent.m_children.Add(this);
        }

        public string Name { get { return m_strName; } set { m_strName = value; } }
        public int Id { get => m_nElement; set => m_nElement = value; }
        public int Uid { get => m_nElementUID; set => m_nElementUID = value; }
        public List<CSElement> Children => m_children;
        public CSElement Parent => m_parent;

        /// <summary>
        /// Pre-order walk that yields this element first, then each subtree in child order. Every
        /// level adds a nested iterator, so deep trees cost more per yielded item.
        /// </summary>
        public IEnumerable<CSElement> RecoursiveView()
        {
            yield return this;
            foreach (CSElement child in Children)
                foreach (CSElement childindex in child.RecoursiveView())
                    yield return childindex;
        }
        /// <summary>
        /// Same pre-order walk as RecoursiveView, but without the element itself.
        /// </summary>
        public IEnumerable<CSElement> RecoursiveChildren()
        {
            foreach (CSElement child in m_children)
                foreach (CSElement childindex in child.RecoursiveView())
                    yield return childindex;
        }

        /// <summary>
        /// Turns a missing attribute into an empty string.
        /// </summary>
        private string AttrOrDefault(XAttribute attr)
        {
            if (attr == null)
                return string.Empty;
            return attr.Value;
        }

        public void LoadFromXml(XElement root)
        {
            // Parameters and children are cleared up front. A root with the wrong element name
            // therefore leaves no parameters or children, while the old name and ids remain. Tags
            // are not cleared, so tags read here are added after those already held.
            m_parameters.Clear();
            m_children.Clear();
            if (!XML_ELEMENT_NAME.Equals(root.Name.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return;
            // A missing name attribute throws here.
            m_strName = root.Attribute("name").Value;
            // An absent id or uid reads as 0.
            m_nElement = Convert.ToInt32(root.Attribute("id")?.Value);
            m_nElementUID = Convert.ToInt32(root.Attribute("uid")?.Value);

            XElement xParameters = root.Element("Parameters");
            if (xParameters != null)
                foreach (XElement xmlParam in xParameters.Elements("Parameter"))
                {
                    CSParameter param = new CSParameter
                    {
                        Name = AttrOrDefault(xmlParam.Attribute("name")).ToUpper(),
                        Value = AttrOrDefault(xmlParam.Attribute("value")),
                        Caption = AttrOrDefault(xmlParam.Attribute("caption")),
                        Comment = AttrOrDefault(xmlParam.Attribute("comment"))
                    };
                    m_parameters.Add(param);
                }
            var xTags = root.Element("Tags");
            if (xTags != null)
            {
                foreach (XElement xmlTag in xTags.Elements("Tag"))
                {
                    // A tag value that is not an integer is skipped, and a tag with no value
                    // attribute reads as 0.
                    try
                    {
                        m_Tag.Add(Convert.ToInt32(xmlTag.Attribute("value")?.Value));
                    }
                    catch (Exception)
                    {

                    }
                }
                
            }
            var xElements = root.Element("Elements");
            if (xElements != null)
                foreach (XElement xmlElement in xElements.Elements(XML_ELEMENT_NAME))
                {
                    // The child attaches itself to this element in the constructor and then loads
                    // recursively. Elements() matches the element name case-sensitively.
                    CSElement el = new CSElement(this);
                    el.LoadFromXml(xmlElement);
                }
        }

        /// <summary>
        /// Parses the whole stream and loads from its root element.
        /// </summary>
        public void LoadFromXml(Stream stream)
        {
            XElement xRoot = XElement.Load(stream);
            LoadFromXml(xRoot);
        }
        /// <summary>
        /// Appends one Element node to root and recurses into the children. The Parameters, Tags
        /// and Elements sections are written only when non-empty; LoadFromXml reads their absence
        /// as empty.
        /// </summary>
        public void SaveToXml(XContainer root)
        {
            XElement elRoot = new XElement(XML_ELEMENT_NAME);
            root.Add(elRoot);
            elRoot.SetAttributeValue("name", m_strName);
            elRoot.SetAttributeValue("id", m_nElement.ToString());
            elRoot.SetAttributeValue("uid", m_nElementUID.ToString());

            if (m_parameters.Count > 0)
            {
                XElement elParams = new XElement("Parameters");
                elRoot.Add(elParams);
                foreach (CSParameter param in m_parameters)
                {
                    XElement elParam = new XElement("Parameter");
                    elParams.Add(elParam);
                    elParam.SetAttributeValue("name", param.Name);
                    elParam.SetAttributeValue("value", param.Value);
                    elParam.SetAttributeValue("caption", param.Caption);
                    elParam.SetAttributeValue("comment", param.Comment);
                }
            }
            if (m_Tag.Count > 0)
            {
                XElement elTags = new XElement("Tags");
                elRoot.Add(elTags);
                foreach (int tag in m_Tag)
                {
                    XElement elTag = new XElement("Tag");
                    elTags.Add(elTag);
                    elTag.SetAttributeValue("value", tag);
                }
            }
              
            if (m_children.Count > 0)
            {
                XElement elKids = new XElement("Elements");
                elRoot.Add(elKids);
                foreach (CSElement child in m_children)
                    child.SaveToXml(elKids);
            }
        }

        public void ReadFromFile(string strFileName)
        {
            XDocument xDoc = XDocument.Load(strFileName);
            LoadFromXml(xDoc.Root);
        }
        /// <summary>
        /// The file ends up holding this element as the document root.
        /// </summary>
        public void WriteToFile(string strFileName)
        {
            XDocument xDoc = new XDocument();
            SaveToXml(xDoc);

            xDoc.Save(strFileName);
        }

        public override string ToString()
        {
            return m_strName;
        }

        /// <summary>
        /// Turns this element into a deep copy of el that keeps el's ids and uids on every copied
        /// node. Copying an element onto itself does nothing.
        /// </summary>
        public void CopyFrom(CSElement el)
        {
            if (el == this)
                return;
            DeleteAllChildren();
            DeleteAllParams();
            if (m_Tag.Count > 0)
                m_Tag.Clear();
            m_nElement = el.Id;
            m_nElementUID = el.Uid;
            m_strName = el.Name;
            for(int i=0; i<el.m_Tag.Count; ++i)
                m_Tag.Add(el.m_Tag[i]);

            CopyParamsFrom(el);

            ExactCopyChildrenFrom(el);
        }
        /// <summary>
        /// Merges parameters via MergeParamsFrom, then pairs children by upper-cased name in order,
        /// using each destination child at most once. Example: with destination children A, a, B
        /// and source children A, A, A, the first two merge into A and a and the third is added as
        /// a copy. Copies made through AddChildCopy keep the source uid but not its element id.
        /// </summary>
        public void Merge(ref CSElement srcElement, bool bMergeNullValues, bool bSrcValuePriority, bool bSetName)
        {
            if (srcElement == this)
                return;
            if (bSetName)
                Name = srcElement.Name;
            MergeParamsFrom(srcElement, bMergeNullValues, bSrcValuePriority);
            int nSrcChildCount = srcElement.GetChildCount();
            // With no source children, the merge ends after the parameters.
            if (nSrcChildCount <= 0)
                return;

            int nDstChildCount = GetChildCount();
            // Groups this element's children by upper-cased name. Each list keeps child order, so
            // the first source child with a name pairs with the first destination child of that
            // name.
            Dictionary<string, List<CSElement>> arrNames = new Dictionary<string, List<CSElement>>();
            for (int i = 0; i < nDstChildCount; ++i)
            {
                string strName = GetChild(i).Name;
                strName = strName.ToUpper();
                if (arrNames.ContainsKey(strName) == false)
                    arrNames.Add(strName, new List<CSElement>());
                arrNames[strName].Add(GetChild(i));
            }
            for (int i = 0; i < nSrcChildCount; ++i)
            {
                CSElement srcChildEl = srcElement.GetChild(i);
                string strName = srcChildEl.Name;
                strName = strName.ToUpper();

                CSElement childEl = null;
                if (arrNames.ContainsKey(strName) == true && arrNames[strName].Count > 0)
                {
                    childEl = arrNames[strName].First();
                    arrNames[strName].Remove(arrNames[strName].First());
                }

                if (childEl != null)
                    childEl.Merge(ref srcChildEl, bMergeNullValues, bSrcValuePriority, bSetName);
                else
                    AddChildCopy(srcChildEl, null);
            }
        }
        /// <summary>
        /// Rebuilds the children as copies of sourceElement's. Uids and parameters are kept, and
        /// each new node gets the tree-wide maximum id plus one at the moment it is added. Example:
        /// if the largest id left after clearing is 10, the copies get 11, 12, … in pre-order. Tags
        /// are not copied here.
        /// </summary>
        public void CopyChildrenFrom(CSElement sourceElement)
        {
            DeleteAllChildren();

            int nCount = sourceElement.GetChildCount();
            for (int i = 0; i < nCount; ++i)
            {
                CSElement childEl = sourceElement.GetChild(i);
                CSElement pChildElement = AddChild(childEl.Name, GetMaxElementId() + 1, childEl.Uid);
                pChildElement.CopyParamsFrom(childEl);
                pChildElement.CopyChildrenFrom(childEl);
            }
        }

        /// <summary>
        /// Depth-first pre-order search that checks this element before its children and returns
        /// the first element with the id, or null.
        /// </summary>
        public CSElement GetElementById(int nID)
        {
            if (nID == m_nElement)
                return this;
            int nCount = m_children.Count;
            for (int i = 0; i < nCount; ++i)
            {
                CSElement pLogicalChildEl = m_children[i].GetElementById(nID);
                if (pLogicalChildEl != null)
                    return pLogicalChildEl;
            }
            return null;
        }
        /// <summary>
        /// True when child is anywhere below this element, not only a direct child.
        /// </summary>
        public bool HasChild(CSElement child)
        {
            int nCount = m_children.Count;
            for (int i = 0; i < nCount; ++i)
                if (m_children[i] == child || m_children[i].HasChild(child))
                    return true;

            return false;
        }
        /// <summary>
        /// Only moves within one tree are allowed; a null parent detaches the element.
        /// </summary>
        public void ChangeParent(CSElement parent, bool bMakeFirstChild = false)
        {
            // Roots are compared before detaching, so a move within the current tree passes this
            // check.
            if (parent != null && GetRoot() != parent.GetRoot())
                throw new Exception("Невозможно переместить элемент "+Name+" в другое дерево "+parent.GetRoot().Name+". Поддерживается только перемещение в рамках одного дерева.");
            // Removes the element from its old parent first. AddChild or AddChildFirst then set
            // the new parent link, while a null parent leaves the element as a detached root.
            if (m_parent != null)
                Parent.RemoveChild(this);
            if (parent != null)
            {
                if (bMakeFirstChild)
                    parent.AddChildFirst(this);
                else
                    parent.AddChild(this);
            }
            else
                SetParent(parent);
        }
        /// <summary>
        /// Splices the element out: its children are appended, in order, to the end of the parent's
        /// child list, and then it removes itself. A root element is left unchanged.
        /// </summary>
        public void DeleteFromHierarchy()
        {
            if (m_parent == null)
                return;
            int nChildCount = m_children.Count;
            for (int i = 0; i < nChildCount; ++i)
            {
                CSElement pChildEl = m_children[i];
                pChildEl.m_parent = null;
                m_parent.AddChild(pChildEl);
            }
            m_children.Clear();
            Delete();
        }
        /// <summary>
        /// Only the list is emptied; the removed children still hold this element as their parent.
        /// </summary>
        public void DeleteAllChildren()
        {
            m_children.Clear();
        }
        public void Delete()
        {
            if (m_parent != null)
                m_parent.RemoveChild(this);
        }
        public int GetChildCount()
        {
            return m_children.Count;
        }
        /// <summary>
        /// An out-of-range index gives null instead of throwing.
        /// </summary>
        public CSElement GetChild(int nChild)
        {
            if (nChild >= 0 && nChild < m_children.Count)
                return m_children[nChild];
            return null;
        }
        /// <summary>
        /// Returns the first child whose name matches exactly, case included; GetChildNoCase
        /// ignores case.
        /// </summary>
        public CSElement GetChild(string strName)
        {
            int nCount = m_children.Count;
            for (int i = 0; i < nCount; ++i)
                if (String.Compare(strName, m_children[i].Name, false) == 0)
                    return m_children[i];
            return null;
        }
        public CSElement GetChildNoCase(string strName)
        {
            int nCount = m_children.Count;
            for (int i = 0; i < nCount; ++i)
                if (String.Compare(strName, m_children[i].Name, true) == 0)
                    return m_children[i];
            return null;
        }

        public int GetChildIndex(CSElement el)
        {
            return m_children.FindIndex(elm => elm == el);
        }

        public CSElement GetRoot()
        {
            CSElement root = this;
            while (root.Parent != null)
                root = root.Parent;

            return root;
        }
        public CSElement AddChild(string strName)
        {
            return new CSElement(strName, this);
        }

        /// <summary>
        /// The new id is the tree-wide maximum plus one, computed before the child joins the list.
        /// An index outside 0..Count-1 appends, e.g. with 3 children, index 3 and index -1 both add
        /// at the end.
        /// </summary>
        public CSElement InsertChild(int nIdx, string strName)
        {
            CSElement pChildEl = new CSElement(strName);
            pChildEl.m_parent = this;
            pChildEl.m_nElement = GetMaxElementId() + 1;

            if (nIdx >= 0 && nIdx < m_children.Count)
            {
                m_children.Insert(nIdx, pChildEl);
            }
            else
                m_children.Add(pChildEl);
            return pChildEl;
        }

        /// <summary>
        /// Without nModelId, the uid is -1.
        /// </summary>
        public CSElement AddChild(string strName, int nId, int nModelId = -1)
        {
            return new CSElement(strName, this, nId, nModelId);
        }

        public CSElement AddChildCopy(CSElement childToCopy, List<CopyMap> arrMap = null)
        {
            return AddChildCopy(this, childToCopy, arrMap);
        }

        public void DeleteChild(CSElement child)
        {
            RemoveChild(child);
        }

        public void ChangeElementId(int id)
        {
            m_nElement = id;
        }
        /// <summary>
        /// Walks up to the root, so the maximum covers the whole tree and not only this subtree,
        /// starting from this element's own id.
        /// </summary>
        public int GetMaxElementId()
        {
            int id = m_nElement;
            CSElement root = this;
            while (root.Parent != null)
                root = root.Parent;
            return root.GetMaxElementId(id);
        }
        /// <summary>
        /// Returns the larger of nStart and every id in this subtree; child order does not affect
        /// the result.
        /// </summary>
        public int GetMaxElementId(int nStart)
        {
            if (m_nElement > nStart)
                nStart = m_nElement;
            for (int i = m_children.Count - 1; i >= 0; --i)
                nStart = m_children[i].GetMaxElementId(nStart);
            return nStart;
        }
        public int GetLevel()
        {
            int level = 0;
            CSElement parent = Parent;
            while (parent != null)
            {
                level++;
                parent = parent.Parent;
            }
            return level;
        }

        /// <summary>
        /// Throws for an index outside the tag list.
        /// </summary>
        public int GetTag(int n)
        {
            return m_Tag[n];
        }
        /// <summary>
        /// Pads with zeros until index nTag exists, then stores n. Example: with no tags, SetTag(2,
        /// 9) adds three zeros and sets the last entry, giving 0, 0, 9. With three tags, SetTag(1,
        /// 5) only replaces the second entry.
        /// </summary>
        public void SetTag(int nTag, int n)
        {
            if(nTag >= m_Tag.Count - 1)
                for (int i = m_Tag.Count - 1; i < nTag; ++i)
                    m_Tag.Add(0);
            m_Tag[nTag] = n;
        }
        public int GetTagsCount()
        {
            return m_Tag.Count;
        }
        /// <summary>
        /// Returns the live list, so changes made by the caller alter this element's tags.
        /// </summary>
        public List<int> GetTags()
        {
            return m_Tag;
        }

        /// <summary>
        /// Returns the first match in pre-order, or null.
        /// </summary>
        public CSElement FindElementByParameterValue(string strParamName, string strParamValue, bool bIgnoreCase)
        {
            List<CSElement> iRes = new List<CSElement>();
            FindElementsByParameterValueRecursive(this, strParamName, strParamValue, bIgnoreCase, true, ref iRes);

            if (iRes.Count < 1)
                return null;
            else
                return iRes.First();
        }
        /// <summary>
        /// Appends every match in the subtree to arrResult without clearing it first.
        /// </summary>
        public void FindElementsByParameterValue(string strParamName, string strParamValue, bool bIgnoreCase, ref List<CSElement> arrResult)
        {
            FindElementsByParameterValueRecursive(this, strParamName, strParamValue, bIgnoreCase, false, ref arrResult);
        }

        public void FindElementsByParameterName(string strParamName, ref List<CSElement> arrResult)
        {
            FindElementsByParameterNameRecursive(this, strParamName, ref  arrResult);
        }

        /// <summary>
        /// Searches from the parent argument, not from this instance, and checks parent before its
        /// children. With bNeedOne it stops at the first match. String.Compare treats two nulls as
        /// equal.
        /// </summary>
        public void FindElementsByParameterValueRecursive(CSElement parent, string strParamName, string strParamValue, bool bIgnoreCase, bool bNeedOne, ref List<CSElement> arrResult)
        {
            CSParameter param = parent.GetParameter(strParamName);
            if (param != null)
            {
                if (String.Compare(strParamValue, param.Value, bIgnoreCase) == 0)
                {
                    arrResult.Add(parent);
                    if (bNeedOne)
                        return;
                }
            }
            for (int i = 0; i < parent.m_children.Count; ++i)
            {
                FindElementsByParameterValueRecursive(parent.m_children[i], strParamName, strParamValue, bIgnoreCase, bNeedOne, ref arrResult);
                if (bNeedOne)
                    if (arrResult.Count > 0)
                        return;
            }
        }
        public void FindElementsByParameterNameRecursive(CSElement parent, string strParamName, ref List<CSElement> arrResult)
        {
            CSParameter param = parent.GetParameter(strParamName);
            if (param != null)
                arrResult.Add(parent);
            for (int i = 0; i < parent.m_children.Count; ++i)
            {
                FindElementsByParameterNameRecursive(parent.m_children[i], strParamName, ref arrResult);
            }
        }
        /// <summary>
        /// Builds a copy with the same name, id, uid, tags and parameters and a deep copy of the
        /// children. Its parent link points at srcThis, but it is not added to srcThis's child
        /// list; the caller adds it.
        /// </summary>
        public CSElement GetChildExactCopy(CSElement srcThis, CSElement childToCopy)
        {
            CSElement childCopy = new CSElement(childToCopy.Name);
            childCopy.m_parent = srcThis;
            childCopy.m_nElement = childToCopy.Id;
            childCopy.m_nElementUID = childToCopy.Uid;
            if (childToCopy.m_Tag.Count > 0)
                for (int i = 0; i < childToCopy.m_Tag.Count; ++i)
                    childCopy.m_Tag.Add(childToCopy.m_Tag[i]);
            childCopy.CopyParamsFrom(childToCopy);
            childCopy.ExactCopyChildrenFrom(childToCopy);
            return childCopy;
        }
        private void AddChild(CSElement el)
        {
            m_children.Add(el);
            el.SetParent(this);
        }
        private void AddChildFirst(CSElement el)
        {
            m_children.Insert(0, el);
            el.SetParent(this);
        }
        /// <summary>
        /// Copies a subtree under srcThis, keeping names, uids, tags and parameters but not element
        /// ids. When arrMap is given, it records each source/copy pair, parents before children.
        /// </summary>
        private CSElement AddChildCopy(CSElement srcThis, CSElement childToCopy, List<CopyMap> arrMap)
        {
            CSElement childCopy = srcThis.AddChild(childToCopy.Name);
            if (arrMap != null)
            {
                CopyMap map = new CopyMap(ref childToCopy, ref childCopy);
                arrMap.Add(map);
            }
            childCopy.Uid = childToCopy.Uid;
            for (int i = 0; i < childToCopy.m_Tag.Count; ++i)
                childCopy.m_Tag.Add(childToCopy.m_Tag[i]);
            childCopy.CopyParamsFrom(childToCopy);

            int nCount = childToCopy.GetChildCount();
            for (int i = 0; i < nCount; ++i)
            {
                AddChildCopy(childCopy, childToCopy.GetChild(i), arrMap);
            }
            return childCopy;
        }

        private void ExactCopyChildrenFrom(CSElement el)
        {
            int nChildCount = el.GetChildCount();
            if (nChildCount > 0)
            {
                for (int i = 0; i < nChildCount; ++i)
                    m_children.Add(GetChildExactCopy(this, el.GetChild(i)));
            }
        }
        private void AddChildExactCopy(CSElement thisSrc, CSElement childToCopy)
        {
            m_children.Add(GetChildExactCopy(thisSrc, childToCopy));
        }
        private void SetParent(CSElement parent)
        {
            m_parent = parent;
        }
        private void RemoveChild(CSElement child)
        {
            int nCount = m_children.Count;
            for (int i = 0; i < nCount; ++i)
            {
                if (m_children[i] == child)
                {
                    m_children.RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Pre-order walk in which the first element with an id claims it and any later element
        /// with the same id is collected.
        /// </summary>
        private void SelectElemensWithIdCollision(ref List<int> usedIds, ref List<CSElement> elements)
        {
            if (usedIds.FindIndex(id => id == m_nElement) < 0)
                usedIds.Add(m_nElement);
            else
                elements.Add(this);
            for (int i = 0; i < m_children.Count; ++i)
                m_children[i].SelectElemensWithIdCollision(ref usedIds, ref elements);
        }
        /// <summary>
        /// Renumbers colliding ids and reports whether the ids were already unique. Example: ids 1,
        /// 2, 2, 3 in pre-order keep the first 2 and move the second to 4, returning false. usedIds
        /// is searched linearly, so the cost grows with the square of the element count.
        /// </summary>
        public bool ValidateElementIds()
        {
            List<int> usedIds = new List<int>();
            List<CSElement> collisionedElements = new List<CSElement>();
            SelectElemensWithIdCollision(ref usedIds, ref collisionedElements);
            if (collisionedElements.Count() < 1)
                return true;

            int nextId = usedIds.Max() + 1;
            for (int i = 0; i < collisionedElements.Count; ++i)
                collisionedElements[i].Id = nextId++;

            return false;
        }

        /// <summary>
        /// Pairs a source element with its copy; AddChildCopy creates one for each copied node when
        /// a list is passed.
        /// </summary>
        public class CopyMap
        {
            CSElement m_index;
            CSElement m_value;

            public CopyMap(ref CSElement index, ref CSElement value)
            {
                m_index = index;
                m_value = value;
            }
        }

        private string m_strName;

        //id of element
        private int m_nElement;
        private int m_nElementUID;

        /// <summary>
        /// Integer tags indexed from 0; SetTag fills skipped entries with 0.
        /// </summary>
        private List<int> m_Tag = new List<int>();

        private CSElement m_parent;
        /// <summary>
        /// Children in order. GetChild, InsertChild and the XML element order all follow this list.
        /// </summary>
        private List<CSElement> m_children = new List<CSElement>();
        public const string XML_ELEMENT_NAME = "Element";
    }
}
