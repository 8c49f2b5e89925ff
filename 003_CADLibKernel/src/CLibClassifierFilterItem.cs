/*
 * Represents a classifier node in the catalog filter tree whose SQL condition comes from a
 * FilterInfo holding named-parameter, positional-parameter and parameterless forms. The base item
 * receives only the parameterless form, while this class keeps the whole FilterInfo in
 * ParamCoreFilter along with a copy of its parameter-table aliases. The filter getters pick one
 * form, with positional parameters as the default, and add the main table's root condition when
 * the item is a root filter. Each node also carries one classifier value, and the chain of values
 * from the top classifier node down to this one identifies the node for equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FLib;
using NAlgorithms;
using NExtensions;

namespace CADLibKernel
{
	public class CLibClassifierFilterItem : CLibCatalogFilterItem
	{
		/// <summary>
		/// Copied at construction, so later changes to the source FilterInfo's dictionary are not
		/// seen here.
		/// </summary>
		private readonly Dictionary<string, string> mParamTableAliases;

		public readonly CLibClassifier mClassifier;
		public readonly int mLevel;
		public readonly object strValue;

		public CADLibraryBase.FilterInfo ParamCoreFilter;    // Запрос данных классификатора по параметрам (базовый)


		/// <summary>
		/// Yields the parent only when it is also a classifier item; GetPathValues uses this as the
		/// step when walking up the tree.
		/// </summary>
		public static Option<CLibClassifierFilterItem> GetParent(CLibClassifierFilterItem item)
		{
			return (item.ParentClassifier as CLibClassifierFilterItem).ToOption(FLib.Option.IsNotNull);
		}

		public CLibClassifierFilterItem ParentClassifier
		{
			get { return Parent as CLibClassifierFilterItem; }
		}


		public CLibClassifierFilterItem() : base()
		{
			mLevel = 0;
			strValue = "";
		}

		public CLibClassifierFilterItem(CLibCatalogFilterItem parent
											, int nID
											, string strName
											, CADLibraryBase.FilterInfo filterInfo
											, CLibClassifier classifier)
			: base(parent, nID, strName, filterInfo[CADLibraryBase.FilterInfo.E.NoParam])
		{
			mClassifier = classifier;
			mLevel = 0;
			// Null means this node adds nothing to GetPathValues, which drops null values, unlike
			// the empty string set by the parameterless constructor.
			strValue = null;
			IsFileDir = classifier.IsFileMode;

			ParamCoreFilter = filterInfo;
			mParamTableAliases = new Dictionary<string, string>(filterInfo.ParamTableAliases);
		}

		public CLibClassifierFilterItem(CLibCatalogFilterItem parent
											, int nID
											, string strName
											, CADLibraryBase.FilterInfo filterInfo
											, CLibClassifier classifier
											, int nLevel
											, object strVal
											, bool IsFileDir = false)
			: base(parent, nID, strName, filterInfo[CADLibraryBase.FilterInfo.E.NoParam])
		{
			mClassifier = classifier;
			mLevel = nLevel;
			strValue = strVal;
			IsFileDir = classifier.IsFileMode;
			mIsFileDir = IsFileDir;

			ParamCoreFilter = filterInfo;
			mParamTableAliases = new Dictionary<string, string>(filterInfo.ParamTableAliases);
		}

		public override CADLibraryBase.FilterInfo.E PreferredFilterExpression
		{
			get { return CADLibraryBase.FilterInfo.E.PosParam; }
		}

		private bool IsParamCoreFilterEmpty
		{
			get { return IsFilterEmpty(ParamCoreFilter[CADLibraryBase.FilterInfo.E.PosParam]); }
		}

		public override string FullFilter
		{
			get { return FullParamFilter(CADLibraryBase.FilterInfo.E.PosParam); }
		}

		public override string GetFullFilter(CADLibraryBase.FilterInfo.E filter)
		{
			return FullParamFilter(filter);
		}

		public override IsLinkedObjectParam IsLinkedObjectParam
		{
			get { return ParamCoreFilter.IsLinkedObjectParam; }
		}

		private string FullParamFilter(CADLibraryBase.FilterInfo.E filter)
		{
			string fullFilter;
			// The root condition is appended only for root filters, and is prefixed with AND only
			// when the positional core filter is non-empty; with an empty core the result is just
			// the root condition.
			string sRootCondition = RootFilter ? ((IsParamCoreFilterEmpty ? "" : " AND ") + CADLibraryBase.MainTableInfo[mIsFileDir].RootCondition) : "";
			// Auto resolves to PreferredFilterExpression, which is the positional form for this
			// class.
			fullFilter = ParamCoreFilter[filter == CADLibraryBase.FilterInfo.E.Auto ? PreferredFilterExpression : filter] + sRootCondition;

			return fullFilter;
		}

		public override Option<CADLibraryBase.FilterInfo> FullFilterInfo
		{
			get
			{
				// Builds all three forms with the root condition applied and reuses the copied
				// aliases; the option carries a value only when the base core filter is not empty.
				return new CADLibraryBase.FilterInfo(
										FullParamFilter(CADLibraryBase.FilterInfo.E.NamedParam),
										FullParamFilter(CADLibraryBase.FilterInfo.E.PosParam),
										FullParamFilter(CADLibraryBase.FilterInfo.E.NoParam),
										mParamTableAliases,
										IsLinkedObjectParam
									).ToOption(_ => !IsCoreFilterEmpty);
			}
		}

		public Option<string> GetParamTableAlias(string strParamTable)
		{
			return mParamTableAliases.SafeValue(strParamTable);
		}


		protected override FolderType GetFolderType()
		{
			return IsFileDir ? FolderType.ftFileClassifier : FolderType.ftClassifier;
		}

		public override IEnumerable<object> GetPathValues(bool bIncludeNulls = false)
		{
			// Walks from this node up through classifier parents, reverses into top-down order and
			// drops null values, so the result lists the classifier values from the top level
			// down.
			IEnumerable<object> values =
				this.GetReversedPath(GetParent)
				.Reverse()
				.Select(item => item.strValue)
				.Where(val => val != null);

			// Without bIncludeNulls the sequence is additionally passed through
			// CLibClassifier.RemoveNullClassifierValue.
			if ( bIncludeNulls )
				return values;

			return CLibClassifier.RemoveNullClassifierValue(values);
		}

		public override bool Equals(object obj)
		{
			CLibClassifierFilterItem item2 = obj as CLibClassifierFilterItem;
			// Both the base comparison and an item-by-item match of the value paths are required.
			return item2 != null
				&& base.Equals(obj)
				&& GetPathValues().EqualsItemwise(item2.GetPathValues());
		}

		public override int GetHashCode()
		{
			// Using only the base hash is consistent, because equal items must also be equal under
			// the base comparison.
			return base.GetHashCode();
		}
	}
}
