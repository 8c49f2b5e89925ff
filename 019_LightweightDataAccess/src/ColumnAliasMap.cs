/*
 * Exposes a DynamicDataRecord's columns as dynamic members, renaming them through an optional
 * alias map, and passes single integer indexes to the record by position.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace LightweightDataAccess {
  internal class ColumnAliasMap: DynamicObject {
    public ColumnAliasMap(DynamicDataRecord record, IDictionary<string, string> map) {
      this.mRecord = record;
      this.mMap = map;
    }

    public override bool TryGetMember(GetMemberBinder binder, out object result) {
      if(mMap != null) {
        // With a map, the member name is an alias whose mapped value is the real column name.
        result = this.mRecord[this.mMap[binder.Name]];
      } else {
        result = this.mRecord[binder.Name];
      }
      return true;
    }

    public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result) {
      if(indexes.Length == 1 && indexes[0] is int) {
        result = this.mRecord[(int) indexes[0]];
        return true;
      } else {
        result = null;
        return false;
      }
    }

    private readonly DynamicDataRecord mRecord;
    private readonly IDictionary<string, string> mMap;
  }
}
