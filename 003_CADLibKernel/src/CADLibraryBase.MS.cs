/*
 * Builds an ElementMS from a dynamic object row and its category row, and pairs it with the
 * object's idObject.
 */
using System;
using System.Data.SqlClient;
using CoSql;
using NData;
using NExtensions;
using System.Collections.Concurrent;
using Npgsql;
using System.Data.Common;

namespace CADLibKernel {
  public partial class CADLibraryBase:IObjectTreeQuery {

    Tuple<ElementMS,int> CreateElementMS( dynamic objects, dynamic objcats) {
      // A null Tag becomes 0, and the UID is wrapped in braces, so "A1" gives "{A1}".
      var item = new ElementMS() {
        id = (int)objects.idElementLocal,
        tag = (int)(objects.Tag ?? 0),
        uid = "{" + objects.UID + "}",
        name = objects.Name,
        category = objcats.Name,
        categoryCaption = objcats.Caption
      };
      // idObject goes in the tuple's second item because the element's id holds idElementLocal.
      return new Tuple<ElementMS,int>( item, objects.idObject);
    }
  }
}
