/*
 * Carries a parameter category's name and two order values, filled by one of five constructors
 * from nothing, a name, a data reader row, two dynamic objects or a ParamDefCategory. No
 * constructor sets idParamCategory or Readonly, so they stay 0 and false.
 */
using System.Text;
using System.Data.Common;


namespace CADLibKernel
{
    public class CLibParamCategoryInfo
    {
        public string mstrName;

        public int idParamCategory;
		public int idCategoryOrder;
		public int idParamOrder;
        public bool Readonly;

        public CLibParamCategoryInfo()
        {
            mstrName = "";
			idCategoryOrder = int.MaxValue;
			idParamOrder = int.MaxValue;
        }

        public CLibParamCategoryInfo(string strName)
        {
            mstrName = strName;
			idCategoryOrder = int.MaxValue;
			idParamOrder = int.MaxValue;
        }

        public CLibParamCategoryInfo(DbDataReader reader)
        {
            // The reader's columns are read by position: 0 is the name, 1 the category order, 2
            // the parameter order.
            mstrName = reader.GetString(0);
			idCategoryOrder = reader.GetInt32(1);
			idParamOrder = reader.GetInt32(2);
        }
        public CLibParamCategoryInfo(dynamic pc,dynamic pcs)
        {
            // The name and category order come from pc, but the parameter order comes from pcs.
            mstrName = pc.Name;
            idCategoryOrder = pc.CategoryOrder;
            idParamOrder = pcs.ParamOrder;
        }
        public CLibParamCategoryInfo(ParamDefCategory pdc)
        {
            mstrName = pdc.name;
            idCategoryOrder = pdc.categoryOrder;
            idParamOrder = pdc.paramOrder;
        }
    }
}
