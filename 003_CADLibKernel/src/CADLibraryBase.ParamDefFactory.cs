/*
 * Builds classifier parameter definitions by combining two dynamic records: cp supplies the
 * definition id and link settings, and pd supplies the type, name and caption.
 */
using System.Resources;
using System.Drawing.Imaging;
using System.Linq.Expressions;

using FLib;
using Ionic.Zip;
using LightweightDataAccess;
using SylaLia;

namespace CADLibKernel {
    public partial class CADLibraryBase : IObjectTreeQuery {
        private sealed partial class ParamDefFactory {
            internal CLibClassifier.CLibParamDef CreateParamDef(dynamic cp, dynamic pd) {
                // In file mode the parameter is never linked and gets no relation type; outside
                // file mode, a null cp.idObjectRelationType also yields none.
                return new CLibClassifier.CLibParamDef(
                    cp.idParamDef,
                    pd.idType,
                    pd.Name,
                    pd.Caption,
                    new IsLinkedObjectParam(!bFileMode && (bool)cdl.Connection.DbBool(cp.IsLinkedObjectParam)),
                    !bFileMode && cp.idObjectRelationType != null
                        ? new opt<idObjectRelationType>(new idObjectRelationType(cp.idObjectRelationType))
                        : opt<idObjectRelationType>.none);
            }
        }
    }
}
