namespace CADLibKernel
{
    /// <summary>
    /// Класс описывающий единицу измерения 
    /// </summary>
    public class CMeasureUnit
    {
        /// <summary>
        /// id ед из
        /// </summary>
        public int m_nIdMeasureUnit;
        /// <summary>
        /// id измерения которому принадлежит данная ед измерения
        /// </summary>
        public int m_nIdMeasurement;
        public string m_strSysName;
        /// <summary>
        /// Полное название ед измерения
        /// </summary>
        public string m_nLongName;
        /// <summary>
        /// Сокращенное назване ед изм
        /// </summary>
        public string m_nShortName;
        /// <summary>
        /// Коэф ед изм
        /// </summary>
        public double m_fCoefficient;
        /// <summary>
        /// Комментарии
        /// </summary>
        public string m_strComment;
        /// <summary>
        /// Формула перевода базовой ед изм
        /// </summary>
        public string m_strToBaseFunction;
        public string m_strFromBaseFunction;
        public CMeasureUnit()
        {
            m_nIdMeasureUnit = 0;
            m_nIdMeasurement = 0;
            m_nLongName = "";
            m_nShortName = "";
            // Default scaling of 1 means a new unit converts to the base unit unchanged.
            m_fCoefficient = 1;
            m_strComment = "";
            m_strToBaseFunction = "";
            m_strFromBaseFunction = "";
            m_strSysName = "";

        }
        /// <summary>
        /// Copies every field one by one; a field added to the class must also be added here or
        /// copies will lose it.
        /// </summary>
        public CMeasureUnit(CMeasureUnit other)
        {
            m_nIdMeasureUnit = other.m_nIdMeasureUnit;
            m_nIdMeasurement = other.m_nIdMeasurement;
            m_nLongName = other.m_nLongName;
            m_nShortName = other.m_nShortName;
            m_fCoefficient = other.m_fCoefficient;
            m_strComment = other.m_strComment;
            m_strToBaseFunction = other.m_strToBaseFunction;
            m_strFromBaseFunction = other.m_strFromBaseFunction;
            m_strSysName = other.m_strSysName;
        }
         /// <summary>
         /// Builds the unit from a dynamic row; a null row leaves every field at its type default,
         /// so strings stay null and the coefficient is 0, not 1.
         /// </summary>
         public CMeasureUnit(dynamic row)
	  {
		Load(row);
	   }
	   protected void  Load(dynamic row)
	   {
		 if (row == null)return;

		 m_nIdMeasureUnit = row.idMeasureUnit ;
		 m_nIdMeasurement = row.idMeasurement ;
		 m_nLongName = row.LongName ?? "";
		 m_nShortName = row.ShortName ?? "";
		 // A missing coefficient falls back to 1, matching the parameterless constructor, so an
		 // unscaled unit keeps its value unchanged.
		 m_fCoefficient = row.Coefficient ?? 1;
		 m_strComment = row.Comment ?? "";
		 m_strToBaseFunction = row.ToBaseFunction ?? ""; 
		 m_strFromBaseFunction = row.FromBaseFunction ?? "";
         // Unlike the other text fields, SysName has no empty-string fallback, so a null column
         // leaves this field null.
         m_strSysName = row.SysName;
	   }	 
    }
}
