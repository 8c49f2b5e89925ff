/*
 * Describes two database tables by name, alias and related category and directory tables, and
 * builds SQL condition fragments that select the top-level rows of each. Object rows are linked
 * through idParentObject, so their root is the rows with no parent. File rows have no such column,
 * so their root condition matches every row.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using NExtensions;

namespace CADLibKernel
{
    public abstract class MainTableInfo
    {
        public string TableName;
        public string TableAlias;
        public string IdColumnName;
        public string NameColumnName;
            
        public string CategoryTableName;
        public string IdCategoryColumnName;

        public string DirectoryTableName;
        public string IdDirectoryColumnName;

        public abstract string RootCondition { get; }

        public abstract string GetRootCondition(string strTableAlias = null); 
    }

    public class ObjectTableInfo : MainTableInfo
    {

        public ObjectTableInfo()
        {
            TableName = "Objects";
            TableAlias = "O";
            IdColumnName = "idObject";
            NameColumnName = "Name";

            CategoryTableName = "ObjectCategories";
            IdCategoryColumnName = "idObjectCategory";

            DirectoryTableName = "DirectoryObjects";
            IdDirectoryColumnName = "idDirectory";
        }

        public override string RootCondition
        {
            get { return "{0}.idParentObject IS NULL".With(TableAlias); }
        }

        public override string GetRootCondition(string strTableAlias)
        {
            // With no alias, the column is left unqualified.
            if (string.IsNullOrWhiteSpace(strTableAlias))
                return "idParentObject IS NULL".With(strTableAlias);
            else
                return "{0}.idParentObject IS NULL".With(strTableAlias);
        }

        public string GetParentCondition(int idParent)
        {
            // A positive id such as 5 gives "O.idParentObject = 5"; zero or negative ids fall back
            // to the root rows.
            if (idParent > 0)
                return "{0}.idParentObject = {1}".With(TableAlias, idParent);
            else
                return RootCondition;
        }
    }

    public class FileTableInfo : MainTableInfo
    {

        public FileTableInfo()
        {
            TableName = "Files";
            TableAlias = "F";
            IdColumnName = "idFile";
            NameColumnName = "FileName";

            CategoryTableName = "FileCategories";
            IdCategoryColumnName = "idFileCategory";

            DirectoryTableName = "DirectoryFiles";
            IdDirectoryColumnName = "idFileDirectory";
        }

        public override string RootCondition
        {
            // An always-true predicate, so it can sit in a WHERE clause without filtering out any
            // file.
            get { return "1 = 1" ; }
        }

        public override string GetRootCondition(string strTableAlias)
        {
            // The alias is ignored, as there is no parent column to qualify.
            return "1 = 1";
        }
    }
}
