/*
 * Holds one file or folder path together with a dictionary of parameter values keyed by integer
 * id, each value carrying an object and a comment. The constructor records once where the title
 * and extension begin, and Directory, Title and Extension cut the stored path at those offsets.
 * Equality and hashing ignore the case of the path, so these objects compare by path alone.
 */
using System;
using System.Collections.Generic;

namespace  CADLibKernel
{
    /// <summary>
    /// Pairs a parameter value with a free-text comment; the one-argument constructor leaves the
    /// comment empty.
    /// </summary>
    public class CLibParamValue
    {
        public object mValue;
        public string mstrComment;

        public CLibParamValue(object v, string c)
        {
            mValue = v;
            mstrComment = c;
        }

        public CLibParamValue(object v)
        {
            mValue = v;
            mstrComment = "";
        }

        public CLibParamValue(CLibParamValue v)
        {
            mValue = v.mValue;
            mstrComment = v.mstrComment;
        }

        public CLibParamValue(ParamDefVariant v)
        {
            mValue = v.value;
            mstrComment = v.comment;
        }
        public override string ToString()
        {
          // Throws NullReferenceException when mValue is null.
          return   mValue.ToString();
        }
        public object Value
        {
            get
            {
                return mValue;
            }
        }
     }

    public class CLibFilePropertySet
    {
        private bool mFolder;
        private object mTag;

        Dictionary<int, CLibParamValue> mParameters = new Dictionary<int, CLibParamValue>();

        private string mFileName;
        private int mnTitleFirst;
        private int mnExtensionFirst;

        public string Path
        {

            get { return mFileName; }
        }

        public string Directory
        {
            get
            {
                // Stops just before the last backslash, so "C:\lib\a.dwg" gives "C:\lib"; the path
                // needs at least one backslash, otherwise the length here is -1.
                return mFileName.Substring(0, mnTitleFirst - 1);
            }
        }

        public string Extension
        {
            get
            {
                // With no dot, mnExtensionFirst is 0 and the whole path comes back upper-cased.
                return mFileName.Substring(mnExtensionFirst).ToUpper();
            }
        }

        public string Title
        {
            get
            {
                return mFileName.Substring(mnTitleFirst);
            }
        }

        public Dictionary<int, CLibParamValue> Parameters
        {
            get { return mParameters; }
            // Each entry is wrapped in a new CLibParamValue, so later edits here leave the
            // caller's value objects untouched; null leaves the set empty.
            set
            {
                mParameters.Clear();
                if (value == null)
                    return;
                    foreach (var p in value)
                    {
                        mParameters.Add(p.Key, new CLibParamValue(p.Value));
                    }
            }
        }

        public Object Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }

        public bool IsFolder
        {
            get { return mFolder; }
        }

        public CLibFilePropertySet(string strFileName, bool bFolder)
        {
            mFolder = bFolder;
            mFileName = strFileName;

            // Both offsets point one past the separator and become 0 when that character is
            // absent.
            mnTitleFirst = strFileName.LastIndexOf('\\') + 1;
            mnExtensionFirst = strFileName.LastIndexOf('.') + 1;
        }

        public override bool Equals(object obj)
        {
            // Compares against obj.ToString() ignoring case, so a plain path string can equal this
            // object; GetHashCode upper-cases the same way.
            return obj != null && mFileName.ToUpper() == obj.ToString().ToUpper();
        }

        public override int GetHashCode()
        {
            return mFileName.ToUpper().GetHashCode();
        }

        public override string ToString()
        {
            return mFileName;
        }

        public void SetComment(int nParamId, string strCommentNew)
        {
            // A missing id is added with an empty value, so a comment can be set before any value.
            if (mParameters.ContainsKey(nParamId))
                mParameters[nParamId].mstrComment = strCommentNew;
            else
                mParameters.Add(nParamId, new CLibParamValue("", strCommentNew));
        }

        public void SetValue(int nParamId, string strVal)
        {
            if (mParameters.ContainsKey(nParamId))
                mParameters[nParamId].mValue = strVal;
            else
                mParameters.Add(nParamId, new CLibParamValue(strVal, ""));
        }

        public void RemoveParameter(int n)
        {
            if (mParameters.ContainsKey(n))
                mParameters.Remove(n);
        }

        public void ClearValues()
        {
            // Only fields of the stored objects change, not the dictionary, so iterating Keys is
            // allowed.
            foreach (var k in mParameters.Keys)
                mParameters[k].mValue = "";
        }

        public void AddParameter(int nParamId)
        {
            if (mParameters.ContainsKey(nParamId) == false)
                mParameters.Add(nParamId, new CLibParamValue("", ""));
        }

    }
}
