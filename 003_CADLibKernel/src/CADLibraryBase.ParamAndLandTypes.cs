/*
 * Nested data classes of CADLibraryBase for object parameters and land surfaces. ParamDef2
 * describes a parameter and compares and equates by Id alone. ParamValue pairs a ParamDef2 with a
 * value and renders as "name = value". LandSurfaceEx adds to LandSurface an origin point and three
 * axis vectors, each stored as separate X, Y and Z doubles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using CADLibKernel.ObjectUpdate;
using CoSql;
using FLib;
using NLog;
using NLib;


namespace CADLibKernel {
    public partial class CADLibraryBase : IObjectTreeQuery {
        #region New stuff
        #region Request construction utils
        public partial class LinkedObjectConditions {
            public List<CLibFilterItem> Conditions { get; set; }
            public bool IncludeLinkedChildren { get; set; }
        }

        public class ParamDef2 : IComparable, IComparable<ParamDef2>, IEquatable<ParamDef2> {
            public string Name;
            public string Caption;
            public int Id;
            #region IComparable

            /// <summary>
            /// A ParamDef2 argument is compared by Id. Any other argument goes to
            /// int.CompareTo(object), which returns 1 for null and throws ArgumentException for
            /// anything but a boxed int.
            /// </summary>
            public int CompareTo(object obj) {
                var other = obj as ParamDef2;
                return other != null ? CompareTo(other) : Id.CompareTo(obj);
            }

            public int CompareTo(ParamDef2 other) {
                // Ordering uses only Id. Name and Caption play no part.
                return Id.CompareTo(other.Id);
            }

            /// <summary>
            /// Two definitions with the same Id are equal even when their Name or Caption differ.
            /// </summary>
            public bool Equals(ParamDef2 other) {
                return Id.Equals(other.Id);
            }

            #endregion
        }
        
        
        
        /// <summary>
        /// Описание значения параметра объекта
        /// </summary>
        public class ParamValue {
            /// <summary>
            /// Описание параметра
            /// </summary>
            public ParamDef2 ParamDef;
            /// <summary>
            /// Значение параметра
            /// </summary>
            public object Value;
            public string Comment;

            public override string ToString() {
                // For Name "Width" and Value 5 this gives "Width = 5". A null Value gives "Width =
                // ".
                return string.Format("{0} = {1}", ParamDef.Name, Value);
            }
        }

        public class ParamValueEx : ParamValue {
            public string Path;
            /// <summary>
            /// Path is not printed, so the text is the same as the base ToString.
            /// </summary>
            public override string ToString() {
                return string.Format("{0} = {1}", ParamDef.Name, Value);
            }
        }

        #endregion
        #region Lands

        /// <summary>
        /// Описание участка земли, к которому привязан проект
        /// </summary>
        public class LandSurface {
            public int Id { get; set; }
            public Guid Uid { get; set; }
            public string Name { get; set; }
            public int? Color { get; set; }
            public int OwnerObjectId { get; set; }
        }

        public class LandSurfaceEx : LandSurface {
            /// <summary>
            /// The origin point of the surface's coordinate frame. The XAxis, YAxis and ZAxis
            /// triples below give that frame's axis directions.
            /// </summary>
            public double Origin_X;
            public double Origin_Y;
            public double Origin_Z;

            public double XAxis_X;
            public double XAxis_Y;
            public double XAxis_Z;

            public double YAxis_X;
            public double YAxis_Y;
            public double YAxis_Z;

            public double ZAxis_X;
            public double ZAxis_Y;
            public double ZAxis_Z;
        }

        #endregion
        #endregion
    }
}
