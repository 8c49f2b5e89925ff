/*
 * Represents one library object or file, parsed from a slash-separated descriptor and linked to
 * its parent catalog or folder. Its parameters and preview image are Dependent values built from
 * query methods. Those methods find the catalog by walking up the parents and query it by the
 * object's GUID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Data;
using FLib;
using System.Drawing;
using System.IO;
using CADLibKernel.ObjectUpdate;

namespace CADLibKernel.Models.ObjectUpdate
{
    using Parameter = CADLibKernel.ObjectUpdate.Parameter;

    public class LibObject : ICADLibItem
    {
        private readonly Either<Catalog, Folder> mParent;
        private readonly string mQName;
        private readonly string mGUID;
        private readonly string mName;

        private readonly bool mbIsFile;
        private readonly int mnID;
        private readonly int mnSysCategory;

        public LibObject(Either<Catalog, Folder> parent, string strObject, bool bIsFile)
        {
            mParent = parent;
            mQName = strObject;
            mbIsFile = bIsFile;

            // The descriptor is GUID/ID/category/name: "g1/42/7/Pump/A" gives GUID "g1", id 42,
            // category 7 and name "Pump/A", since the name is everything after the third slash.
            // With fewer than three slashes, or a non-numeric id or category, Substring or
            // int.Parse throws.
            var nPos = strObject.IndexOf('/');
            mGUID = strObject.Substring(0, nPos);
            var nStartPos = nPos + 1;
            nPos = strObject.IndexOf('/', nStartPos);
            mnID = int.Parse(strObject.Substring(nStartPos, nPos - nStartPos));
            nStartPos = nPos + 1;
            nPos = strObject.IndexOf('/', nStartPos);
            mnSysCategory = int.Parse(strObject.Substring(nStartPos, nPos - nStartPos));
            mName = strObject.Substring(nPos + 1);

            mParameters = Dependency.Dependent.Create(queryParameters);
            mPreview = Dependency.Dependent.Create(queryPreview);
        }

        public Catalog Catalog { get { return mParent.Select(c => c, f => f.GetCatalog()); } }

        public override string ToString()
        {
            return Name;
        }

        public string Id { get { return mGUID; } }
        public bool IsFile { get { return mbIsFile; } }
        public int nID { get { return mnID; } }
        public int nSysCategoryID { get { return mnSysCategory; } }
        public string SystemName { get { return Name; } }
        public string Name { get { return mName; } }
        public string QName { get { return mQName; } }
        /// <summary>
        /// The parsed id doubles as DbId, and objects have no subitems or nested objects.
        /// </summary>
        public int DbId { get { return mnID; } }
        public IEnumerable<ICADLibItem> Subitems { get { return Empty<ICADLibItem>.Seq; } }
        public IEnumerable<ICADLibItem> Objects { get { return Empty<ICADLibItem>.Seq; } }

        private readonly Dependency.Dependent<List<Parameter>> mParameters;
        /// <summary>
        /// Each read wraps the Dependent's list in a new ReadOnlyCollection, which is a view over
        /// that same list rather than a copy.
        /// </summary>
        public ReadOnlyCollection<Parameter> Parameters { get { return new ReadOnlyCollection<Parameter>(mParameters.Value); } }
        private List<Parameter> queryParameters()
        {
            // Files and objects are queried through different catalog methods, chosen by the flag
            // passed at construction.
            if( mbIsFile )
                return mParent.Select(c => c, f => f.GetCatalog()).QueryFileParameters(Id);

            return mParent.Select(c => c, f => f.GetCatalog()).QueryObjectParameters(Id);
        }


        private readonly Dependency.Dependent<Option<Image>> mPreview;
        public Option<Image> Preview { get { return mPreview.Value; } }
        private Option<Image> queryPreview()
        {
            Option<byte[]> data = mParent.Select(c => c, f=>f.GetCatalog()).QueryObjectPreview(Id);
            // When there is no preview data the result stays None. Otherwise the bytes are copied
            // into a stream that is rewound to position 0, so FromStream decodes from the start.
            return data.SelectOrNone( preview =>
            {
                // The stream must stay open for the lifetime of the image.
                var stm = new MemoryStream(preview.Length);
                stm.Write(preview,0,preview.Length);
                stm.Position = 0;
                return Image.FromStream(stm).ToOption();
            });
        }
    }
}
