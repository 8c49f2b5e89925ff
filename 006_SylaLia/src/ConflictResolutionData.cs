/*
 * Builds a side-by-side view of named parameters from a source and a destination
 * ConflictParameterList, both grouped by category. Parameters() pairs each source parameter with
 * the destination value of the same name, appends destination-only ones, and caches the result in
 * a dictionary on first call. Parameters(category) does the same within one category but builds
 * new objects every time it is enumerated. Categories lists source categories first, then
 * destination-only ones. Both Lazy lists must be assigned before any of these members is used.
 */
using FLib;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SylaLia
{
    public partial class ConflictResolutionData
    {
        public partial class Parameter
        {
            public readonly string Name;
            public readonly string Caption;

            public string SourceValue;
            public string DestinationValue;

            /// <summary>
            /// The name is shown only when nothing better exists: for name "Width", strCaption1
            /// "Width" and strCaption2 "Breite" the caption is "Breite". A null or blank
            /// strCaption2 keeps strCaption1.
            /// </summary>
            public Parameter(string strName, string strCaption1, string strCaption2)
            {
                Name = strName;
                Caption = strName.Equals(strCaption1) && !string.IsNullOrWhiteSpace(strCaption2) ? strCaption2 : strCaption1;
            }

            /// <summary> The second caption is the one the other side gives the same parameter. </summary>
            public Parameter(string strName, string strCaption1, ConflictParameterList other)
                : this(strName, strCaption1, other.Parameter(strName).Select(p => p.Caption, null))
            {
            }

            public override string ToString()
            {
                // Gives "Name :: source -> destination"; a missing side prints as empty text.
                return "{0} :: {1} -> {2}".With(Name, SourceValue, DestinationValue);
            }
        }
        public string ObjectName;
        public Lazy<ConflictParameterList> SourceParameters;
        public Lazy<ConflictParameterList> DestinationParameters;

        /// <summary>
        /// Built once, on the first Parameters() call, so later changes to either list are not
        /// reflected.
        /// </summary>
        readonly Lazy<Dictionary<string, Parameter>> mParameters;

        public ConflictResolutionData()
        {
            // Keys compare case-insensitively, so two names that differ only in case collide and
            // ToDictionary throws on the duplicate.
            mParameters = new Lazy<Dictionary<string, Parameter>>(() => parameters().ToDictionary(p => p.Name, p => p, StringComparer.InvariantCultureIgnoreCase));
        }

        static string caption(string n1, string c1, string c2)
        {
            if (n1.Equals(c1) && !string.IsNullOrWhiteSpace(c2))
            {
                return c2;
            }
            return c1;
        }

        /// <summary>
        /// Only the destination-only part is sorted: source {Size, Color} and destination {Weight,
        /// Color, Angle} give Size, Color, Angle, Weight.
        /// </summary>
        public IEnumerable<string> Categories => SourceParameters.Value.Keys.Concat(DestinationParameters.Value.Keys.Where(k => !SourceParameters.Value.ContainsKey(k)).OrderBy(k => k));
        
        public Dictionary<string, Parameter> Parameters()
        {
            return mParameters.Value;
        }

        IEnumerable<Parameter> parameters()
        {
            // Values are turned into text with ToString, so comparison happens on strings, not
            // typed values.
            return SourceParameters.Value.Parameters.Select(p =>
            {
                var pa = new Parameter(p.Key, p.Value.Caption, DestinationParameters.Value)
                {
                    SourceValue = p.Value.Value.ToString()
                };
                var po = DestinationParameters.Value.Parameter(p.Key);
                // A source parameter absent from the destination keeps a null DestinationValue.
                pa.DestinationValue = po.Select(pv => pv.Value.ToString(), null);
                return pa;
            }).Concat(DestinationParameters.Value.Parameters.Where(p => !SourceParameters.Value.ContainsParameter(p.Key)).Select(p => new Parameter(p.Key, p.Value.Caption, SourceParameters.Value)
            {
                SourceValue = null,
                DestinationValue = p.Value.Value.ToString()
            }));
        }

        public IEnumerable<Parameter> Parameters(string strCategory)
        {
            var os = SourceParameters.Value.TryGet(strCategory);
            var od = DestinationParameters.Value.TryGet(strCategory);
            if (os.HasValue && od.HasValue)
            {
                return
                   os.ValueOrError().Select(p =>
                    {
                        var pa = new Parameter(p.Key, p.Value.Caption, DestinationParameters.Value)
                        {
                            SourceValue = p.Value.Value.ToString()
                        };
                        // The destination value is searched only in the same destination category,
                        // while the caption comes from the whole destination list.
                        var po = od.ValueOrError().TryGet(p.Key);
                        pa.DestinationValue = po.Select(pv => pv.Value.ToString(), null);
                        return pa;
                    }).Concat(od.ValueOrError().Where(p => !os.ValueOrError().ContainsKey(p.Key)).Select(p => new Parameter(p.Key, p.Value.Caption, SourceParameters.Value)
                    {
                        SourceValue = null,
                        DestinationValue = p.Value.Value.ToString()
                    }));
            }
            // In the single-sided cases the missing side stays null for every parameter.
            if (os.HasValue)
            {
                return os.ValueOrError().Select(p => new Parameter(p.Key, p.Value.Caption, DestinationParameters.Value)
                {
                    SourceValue = p.Value.Value.ToString(),
                    DestinationValue = null
                });
            }
            if (od.HasValue)
            {
                return od.ValueOrError().Select(p => new Parameter(p.Key, p.Value.Caption, SourceParameters.Value)
                {
                    SourceValue = null,
                    DestinationValue = p.Value.Value.ToString()
                });
            }
            // Neither side has the category, so the sequence is empty.
            return Empty<Parameter>.Seq;
        }
    }
}
