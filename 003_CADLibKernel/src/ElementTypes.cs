using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CADLibKernel
{
    /// <summary>
    /// Represents a parameter for a ParameterCollection.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// Backing fields start as empty strings, so a Parameter created by the default constructor
        /// or by XmlSerializer never exposes null unless null is assigned explicitly.
        /// </summary>
        private string mName = "";
        private string mCaption = "";
        private string mValue = "";
        private string mCategory = "";
        private string mComment = "";


        /// <summary>
        /// Default constructor.
        /// </summary>
        public Parameter() { }

        /// <summary>
        /// No argument is checked, so passing null stores null and the matching attribute is then
        /// left out of the XML output.
        /// </summary>
        public Parameter(string name, string caption, string value, string paramCategory, string comment)
        {
            mName = name;
            mCaption = caption;
            mValue = value;
            mCategory = paramCategory;
            mComment = comment;
        }

        /// <summary>
        /// Получить сроку имени параметра.
        /// </summary>
		[XmlAttribute]
        public string name
        {
            // The lower-case property names are the XML attribute names; renaming a property
            // changes the serialized format and breaks reading of existing files.
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// Получить строку заголовка параметра.
        /// </summary>
		[XmlAttribute]
        public string caption
        {
            get { return mCaption; }
            set { mCaption = value; }
        }

        /// <summary>
        /// Получить строку значения параметра.
        /// </summary>
		[XmlAttribute]
        public string value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        /// <summary>
        /// Получить категорию параметра.
        /// </summary>
		[XmlAttribute]
        public string category
        {
            get { return mCategory; }
            set { mCategory = value; }
        }

        /// <summary>
        /// Получить комментарий параметра.
        /// </summary>
		[XmlAttribute]
        public string comment
        {
            get { return mComment; }
            set { mComment = value; }
        }

        /// <summary>
        /// Output the parameter as [name] = value.
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Brackets mark the name so that empty names stay visible, for example "[Length] =
            // 250" or "[] = 250".
            return string.Format("[{0}] = {1}", mName, mValue);
        } //ToString()
    } //class Parameter


    /// <summary>
    /// Describes a parameter definition.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class ParamDefCategory
    {
        /// <summary>
        /// Internal name of the category.
        /// </summary>
		[XmlAttribute]
        public string name;

        /// <summary>
        /// Order number of the category.
        /// </summary>
		[XmlAttribute]
        public int categoryOrder;

        /// <summary>
        /// Order number of the parameter in the category.
        /// </summary>
		[XmlAttribute]
        public int paramOrder;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParamDefCategory()
        {
            // Orders default to int.MaxValue so that entries read without explicit orders sort
            // after every numbered entry. Adding 1 to these values overflows to a negative number
            // unless the code runs in a checked context.
            name = "";
            categoryOrder = int.MaxValue;
            paramOrder = int.MaxValue;
        } //ParamDefCategory()

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="strName">Internal name of the category.</param>
        /// <param name="catOrder">Order number of the category.</param>
        /// <param name="parOrder">Order number of the parameter in the category.</param>
        public ParamDefCategory(string strName, int catOrder, int parOrder)
        {
            // The orders are taken as given; duplicate or negative values are neither rejected nor
            // normalised.
            name = strName;
            categoryOrder = catOrder;
            paramOrder = parOrder;
        } //ParamDefCategory()
    } //class ParamDefCategory


    /// <summary>
    /// Describes a parameters definition preset variant.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class ParamDefVariant
    {
        /// <summary>
        /// Variant name.
        /// </summary>
		[XmlAttribute]
        public string value;

        /// <summary>
        /// Description (comment).
        /// </summary>
		[XmlAttribute]
        public string comment;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParamDefVariant()
        {
            // Initialised to empty strings rather than null, so an unset variant still writes both
            // attributes.
            value = "";
            comment = "";
        }

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="strName">Variant name.</param>
        /// <param name="strComment">Description (comment).</param>
        public ParamDefVariant(string strName, string strComment)
        {
            // The variant name is stored in the field called value, which is also the XML
            // attribute name.
            value = strName;
            comment = strComment;
        } //ParamDefVariant()
    } //class ParamDefVariant


    /// <summary>
    /// Describes a parames definition.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class ParamDef
    {
        /// <summary>
        /// Internal name of the parameter.
        /// </summary>
		[XmlAttribute]
        public string name;

        /// <summary>
        /// Displayed name of the parameter.
        /// </summary>
		[XmlAttribute]
        public string caption;

        /// <summary>
        /// Parameter type.
        /// </summary>
		[XmlAttribute]
        public int type;

        /// <summary>
        /// Maximum length for string type parameters.
        /// </summary>
		[XmlAttribute]
        public int size;

        /// <summary>
        /// Read-only flag.
        /// </summary>
		[XmlAttribute]
        public bool isReadonly;

        /// <summary>
        /// Default value of the parameter.
        /// </summary>
		[XmlAttribute]
        public string defaultValue;

        /// <summary>
        /// Comment to default value of the parameter.
        /// </summary>
		[XmlAttribute]
        public string defaultComment;

        /// <summary>
        /// Parameter categories.
        /// </summary>
        public List<ParamDefCategory> Categories;

        /// <summary>
        /// Parameter preset variants.
        /// </summary>
        public List<ParamDefVariant> Variants;

        /// <summary>
        /// Parameter precision
        /// </summary>
		[XmlAttribute]
        public int precision;

        /// <summary>
        /// Parameter valueType
        /// </summary>
		[XmlAttribute]
        public int valueType;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParamDef()
        {
            // After deserialization or the default constructor, the Categories and Variants lists
            // may be null, so callers must check for null before adding to them. Only the
            // initialization constructor creates empty lists.
            name = null;
            caption = null;
            type = 0;
            size = 0;
            isReadonly = false;
            defaultValue = null;
            defaultComment = null;
            Categories = null;
            Variants = null;
            // Precision -1 is the unset marker shared by both constructors, and valueType defaults
            // to 1 in both; keep the two constructors in step if either default changes.
            precision = -1;
            valueType = 1;
        } //ParamDefinition()

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="Name">Internal parameter name.</param>
        /// <param name="Caption">Displayed name of the parameter.</param>
        /// <param name="idType">Parameter type.</param>
        /// <param name="Size">Maximum length for string type parameters.</param>
        /// <param name="Readonly">Read-only flag.</param>
        /// <param name="DefaultValue">Default value of the parameter.</param>
        /// <param name="DefaultValueComment">Comment to Default value of the parameter</param>
        public ParamDef(string Name, string Caption, int idType, int Size, bool Readonly, string DefaultValue, string DefaultValueComment)
        {
            // Parameters are stored as given; size and type are not validated against each other.
            name = Name;
            caption = Caption;
            type = idType;
            size = Size;
            isReadonly = Readonly;
            defaultValue = DefaultValue;
            defaultComment = DefaultValueComment;
            // Fresh lists on every instance, so each definition owns its categories and variants
            // and no list is shared between definitions.
            Categories = new List<ParamDefCategory>();
            Variants = new List<ParamDefVariant>();
            precision = -1;
            valueType = 1;
        } //ParamDefinition()
    } //class ParamDef


    /// <summary>
    /// Описание файлов, включенных в объект.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class FileCategory
    {
        /// <summary>
        /// Internal name of the category.
        /// </summary>
		[XmlAttribute]
        public string name;

        /// <summary>
        /// Category displayed name.
        /// </summary>
		[XmlAttribute]
        public string caption;

        /// <summary>
        /// True - File exists in one copy, False - File exists in many copies (multifile category).
        /// </summary>
		[XmlAttribute]
        public bool isUnique;

        /// <summary>
        /// File category icon path.
        /// </summary>
		[XmlAttribute]
        public string icon;

        /// <summary>
        /// True - the category contains non-dependent files, else - the category contains dependent files.
        /// </summary>
		[XmlAttribute]
        public bool isAutonomous;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileCategory()
        {
            // Default category is a single-copy, autonomous file category, matching the true/true
            // meaning described on isUnique and isAutonomous.
            name = "";
            caption = "";
            isUnique = true;
            isAutonomous = true;
            icon = "";
        } //DataFileCategory()

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="strName">Internal name of the category.</param>
        /// <param name="strCaption">Category displayed name.</param>
        /// <param name="bUnique">True - File exists in one copy, False - File exists in many copies (multifile category).</param>
        /// <param name="bAutonomous">True - the category contains non-dependent files, else - the category contains dependent files.</param>
        /// <param name="strIcon">File category icon path.</param>
        public FileCategory(string strName, string strCaption, bool bUnique, bool bAutonomous, string strIcon)
        {
            // Argument order (bUnique, bAutonomous, strIcon) differs from the field assignment
            // order; pass the flags in the constructor's parameter order.
            name = strName;
            caption = strCaption;
            isUnique = bUnique;
            icon = strIcon;
            isAutonomous = bAutonomous;
        } //FileCategory()
    } //FileCategory


    /// <summary>
    /// Describes an data file inside the object.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class DataFile
    {
        /// <summary>
        /// File name.
        /// </summary>
		[XmlAttribute]
        public string name;

        /// <summary>
        /// File category name.
        /// </summary>
		[XmlAttribute]
        public string category;

        /// <summary>
        /// UID потомка сгенерированный в базе данных.
        /// </summary>
		[XmlAttribute]
        public Guid UID;

        /// <summary>
        /// File data.
        /// </summary>
        public byte[] Data;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public DataFile()
        {
            // UID is not set and stays Guid.Empty until a database value is assigned.
            name = "";
            Data = null;
            category = "";
        } //DataFile()
    } //class DataFile


    /// <summary>
    /// Describes the parameter default value.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class ParameterDefault
    {
        /// <summary>
        /// Parameter internal name.
        /// </summary>
		[XmlAttribute]
        public string name = "";

        /// <summary>
        /// Parameter default value.
        /// </summary>
		[XmlAttribute]
        public string value = "";

        /// <summary>
        /// Parameter default value comment.
        /// </summary>
		[XmlAttribute]
        public string comment = "";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParameterDefault() { }

        /// <summary>
        /// Initiailization constructor
        /// </summary>
        /// <param name="strName">Parameter internal name.</param>
        /// <param name="strValue">Parameter default value.</param>
        /// <param name="strComment">Description.</param>
        public ParameterDefault(string strName, string strValue, string strComment)
        {
            // Arguments may be null; unlike the field initializers, the constructor does not
            // replace null with empty strings.
            name = strName;
            value = strValue;
            comment = strComment;
        }
    } //class ParameterDefault


    /// <summary>
    /// Описания категорий объектов сборки.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class ObjectCategory
    {
        /// <summary>
        /// Category internal name.
        /// </summary>
		[XmlAttribute]
        public string name = "";

        /// <summary>
        /// Category displayed name.
        /// </summary>
		[XmlAttribute]
        public string caption = "";

        /// <summary>
        /// Category icon path.
        /// </summary>
		[XmlAttribute]
        public string icon = "";

        /// <summary>
        /// Name calculation flag.
        /// </summary>
		[XmlAttribute]
        public short nameCalculation;

        /// <summary>
        /// Name calculation formula.
        /// </summary>
		[XmlAttribute]
        public string nameFormula = "";

        /// <summary>
        /// Parameter default values of the category.
        /// </summary>
        public List<ParameterDefault> DefaultParameters;

        /// <summary>
        /// Parameters displayed in Attributes tree.
        /// </summary>
        public List<string> TableRepresentation;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public ObjectCategory() { }

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="strName">Category internal name.</param>
        /// <param name="strCaption">Category displayed name.</param>
        /// <param name="strIcon">Category icon path.</param>
        /// <param name="calculation">Name calculation flag.</param>
        /// <param name="strFormula">Name calculation formula.</param>
        public ObjectCategory(string strName, string strCaption, string strIcon, short calculation, string strFormula)
        {
            // Lists are created only by this constructor. The default constructor, which
            // XmlSerializer also uses, leaves DefaultParameters and TableRepresentation null
            // unless the XML contains them.
            DefaultParameters = new List<ParameterDefault>();
            TableRepresentation = new List<string>();
            name = strName;
            caption = strCaption;
            icon = strIcon;
            nameCalculation = calculation;
            nameFormula = strFormula;
        } //ObjectCategory()

        /// <summary>
        /// Output the object as string.
        /// </summary>
        /// <returns>Category caption.</returns>
        public override string ToString()
        {
            // The caption, not the internal name, is what list controls display; a null caption
            // shows as empty.
            return caption;
        } //ToString()
    } //object category


    /// <summary>
    /// Represents element description.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [XmlType("Element")]
    [Serializable]
    public class ElementMS
    {
        /// <summary>
        /// Id - ObjectSystemID.
        /// </summary>
		[XmlAttribute]
        public int id;

        /// <summary>
        /// Uid - tag from database.
        /// </summary>
		[XmlAttribute("uid")]
        public int tag;

        /// <summary>
        /// Element name.
        /// </summary>
		[XmlAttribute]
        public string name;

        /// <summary>
        /// Element category.
        /// </summary>
		[XmlAttribute]
        public string category;

        /// <summary>
        /// Element GUID (Globally Unique Identification number).
        /// </summary>
        [XmlAttribute("guid")]
        public string uid;

        /// <summary>
        /// Category caption.
        /// </summary>
		[XmlAttribute]
        public string categoryCaption;

        /// <summary>
        /// Параметры объекта.
        /// </summary>
        public List<Parameter> Parameters;

        /// <summary>
        /// Дочерние элементы данного объекта сборки.
        /// </summary>
		[XmlArray]
        public List<ElementMS> Elements;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public ElementMS()
		{
            // XML attribute names differ from the field names: tag is written as "uid" and uid as
            // "guid". Renaming these attributes breaks existing XML, and the type is serialized as
            // "Element".
            name = "";
            category = "";
            uid = "";
            categoryCaption = "";
            // Null child collections mean that a leaf element serializes without Parameters or
            // Elements content. Recursive walks over Elements must treat null as having no
            // children.
            Parameters = null;
            Elements = null;
        } //Element()
    } //class Element



    /// <summary>
    /// Represents element description.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class Element
    {
        /// <summary>
        /// Id - ObjectSystemID.
        /// </summary>
        [XmlAttribute]
        public int id;

        /// <summary>
        /// Uid - tag from database.
        /// </summary>
        [XmlAttribute]
        public int tag;

        /// <summary>
        /// Element name.
        /// </summary>
        [XmlAttribute]
        public string name;

        /// <summary>
        /// Element category.
        /// </summary>
        [XmlAttribute]
        public string category;

        /// <summary>
        /// Element GUID (Globally Unique Identification number).
        /// </summary>
        [XmlAttribute]
        public string uid;

        /// <summary>
        /// Category caption.
        /// </summary>
        [XmlAttribute]
        public string categoryCaption;

        /// <summary>
        /// Параметры объекта.
        /// </summary>
        public List<Parameter> Parameters;

        /// <summary>
        /// Дочерние элементы данного объекта сборки.
        /// </summary>
        [XmlArray]
        public List<Element> Elements;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public Element()
        {
            // Same shape as ElementMS but serialized with the field names as attribute names, so
            // the two classes produce different XML for the same data and are not interchangeable
            // when reading files.
            name = "";
            category = "";
            uid = "";
            categoryCaption = "";
            Parameters = null;
            Elements = null;
        } //Element()
    } //class Element

    /// <summary>
    /// Represents additional data of the object.
    /// Class is serializable for save in XML and сsp format.
    /// </summary>
    [Serializable]
    public class ObjectData
    {
        /// <summary>
        /// GUID Объекта, которому принадлежат данные.
        /// </summary>
		[XmlAttribute]
        public string uid;

        /// <summary>
        /// Бинарные данные.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Файлы, включенные в объект.
        /// </summary>
        public List<DataFile> Files;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public ObjectData()
        {
            // Data and Files stay null when absent; consumers must check both before use.
            Files = null;
            Data = null;
            uid = "";
        } //ObjectData()
    } //ObjectData



    /// <summary>
    /// Результат операции с Библиотекой.
    /// </summary>
	[Serializable]
    public class LibOperationResult
    {
        /// <summary>
        /// Код результата.
        /// </summary>
		[XmlAttribute]
        public EObjectOperationResult result;

        /// <summary>
        /// Описание параметров объекта colParams.
        /// </summary>
        public List<string> ParamDefs;

        /// <summary>
        /// Категории объектов.
        /// </summary>
        public List<string> ObjectCategories;

        /// <summary>
        /// Категории файлов, включаемых в объект.
        /// </summary>
        public List<string> FileCategories;

        /// <summary>
        /// Иконки к категориям объектов.
        /// </summary>
        public List<string> Icons;

        /// <summary>
        /// Служебное сообщение.
        /// </summary>
		[XmlAttribute]
        public string message = "";


        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public LibOperationResult() { }
    } //class LibOperationResult

    /// <summary>
    /// Brief information about Database graphics shape.
    /// </summary>
    [Serializable]
    public class ShapeInfoEx
    {
        /// <summary>
        /// Internal id of the graphics shape.
        /// </summary>
        [XmlAttribute]
        public int idGraphics;

        /// <summary>
        /// Internal id of the object.
        /// </summary>
        [XmlAttribute]
        public int idObject;

        /// <summary>
        /// The minimum X coordinate of the shape extents.
        /// </summary>
        [XmlAttribute]
        public double ExtMin_X;

        /// <summary>
        /// The minimum Y coordinate of the shape extents.
        /// </summary>
        [XmlAttribute]
        public double ExtMin_Y;

        /// <summary>
        /// The minimum Z coordinate of the shape extents.
        /// </summary>
        [XmlAttribute]
        public double ExtMin_Z;

        /// <summary>
        /// The maximum X coordinate of the shape extents.
        /// </summary>
        [XmlAttribute]
        public double ExtMax_X;

        /// <summary>
        /// The maximum Y coordinate of the shape extents.
        /// </summary>
        [XmlAttribute]
        public double ExtMax_Y;

        /// <summary>
        /// The maximum Z coordinate of the shape extents.
        /// </summary>
        [XmlAttribute]
        public double ExtMax_Z;

        /// <summary>
        /// X Axis X component.
        /// </summary>
        [XmlAttribute]
        public double XAxis_X;

        /// <summary>
        /// X Axis Y component.
        /// </summary>
        [XmlAttribute]
        public double XAxis_Y;

        /// <summary>
        /// X Axis Z component.
        /// </summary>
        [XmlAttribute]
        public double XAxis_Z;

        /// <summary>
        /// Y Axis X component.
        /// </summary>
        [XmlAttribute]
        public double YAxis_X;

        /// <summary>
        /// Y Axis Y component.
        /// </summary>
        [XmlAttribute]
        public double YAxis_Y;

        /// <summary>
        /// Y Axis Z component.
        /// </summary>
        [XmlAttribute]
        public double YAxis_Z;

        /// <summary>
        /// Z Axis X component.
        /// </summary>
        [XmlAttribute]
        public double ZAxis_X;

        /// <summary>
        /// Z Axis Y component.
        /// </summary>
        [XmlAttribute]
        public double ZAxis_Y;

        /// <summary>
        /// Z Axis Z component.
        /// </summary>
        [XmlAttribute]
        public double ZAxis_Z;

        /// <summary>
        /// Shape color.
        /// </summary>
        [XmlAttribute]
        public int Color;

        /// <summary>
        /// Flag of non-zero Color.
        /// </summary>
        [XmlAttribute]
        public bool ColorDefined;

        /// <summary>
        /// Modification date.
        /// </summary>
        [XmlAttribute]
        public DateTime ModifiedDate;

        /// <summary>
        /// Internal id of the mesh. Default value is zero.
        /// </summary>
        [XmlAttribute]
        public int idMesh;

        /// <summary>
        /// Размер геометрии детали в килобайтах
        /// </summary>
        [XmlAttribute]
        public int GraphicsSize;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ShapeInfoEx() { }
    } //class ShapeInfoEx

    /// <summary>
    /// Brief information about Database mesh.
    /// </summary>
	[Serializable]
    public class MeshInfoEx
    {
        /// <summary>
        /// Internal id of the mesh.
        /// </summary>
		[XmlAttribute]
        public int idMesh;

        /// <summary>
        /// Modified Date.
        /// </summary>
		[XmlAttribute]
        public DateTime ModifiedDate;

        /// <summary>
        /// Binary mesh data sealed in File_Data blob class.
        /// </summary>
        public byte[] MeshData;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MeshInfoEx()
        {
            // ModifiedDate is left at DateTime.MinValue by this constructor.
            idMesh = 0;
            MeshData = null;
        } //MeshInfoEx()

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="nIdMesh">Id of the mesh.</param>
        /// <param name="modifiedDate">Modified Date.</param>
        /// <param name="data">Binary mesh data sealed in File_Data blob class</param>
        public MeshInfoEx(int nIdMesh, DateTime modifiedDate, byte[] data)
        {
            // The byte array is stored by reference, not copied, so later changes by the caller to
            // data are visible through MeshData.
            idMesh = nIdMesh;
            ModifiedDate = modifiedDate;
            MeshData = data;
        } //MeshInfoEx()
    } //class MeshInfoEx


    /// <summary>
    /// Brief information about Data File in dialog box
    /// </summary>
    [Serializable]
    public class ObjectFileInfoMS
    {

        /// <summary>
        /// UID потомка сгенерированный в базе данных.
        /// </summary>
        [XmlAttribute]
        public Guid UID;

        /// <summary>
        /// File name.
        /// </summary>
		[XmlAttribute]
        public string name;

        /// <summary>
        /// Short category name.
        /// </summary>
		[XmlAttribute]
        public string categoryName;

        /// <summary>
        /// Category displayed name.
        /// </summary>
		[XmlAttribute]
        public string categoryCaption;

        /// <summary>
        /// File id.
        /// </summary>
		[XmlAttribute]
        public int nId;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ObjectFileInfoMS()
        {
            // UID stays Guid.Empty and nId 0 until they are filled from the database.
            name = "";
            categoryName = "";
            categoryCaption = "";
            nId = 0;
        } //ObjectFileInfoMS()
    } //class ObjectFileInfoMS


    /// <summary>
    /// Содержимое сообщения экспертизы. 
    /// </summary>
    [Serializable]
    public class ExpertiseItem
    {
        /// <summary>
        /// id сообщения
        /// </summary>
        [XmlAttribute]
        public int idNote;

        /// <summary>
        /// id предыдущего сообщения ветки обсуждения
        /// </summary>
        [XmlAttribute]
        public int idParentNote;

        /// <summary>
        /// Дата
        /// </summary>
        [XmlAttribute]
        public DateTime Date;

        /// <summary>
        /// Статус объекта экспертизы (может быть исправлено или не исправлено)
        /// </summary>
        [XmlAttribute]
        public string Status;

        /// <summary>
        /// Сообщение.
        /// </summary>
        [XmlAttribute]
        public string Message;

        /// <summary>
        /// Комментарии участника экспертизы
        /// </summary>
        [XmlAttribute]
        public string Comment;

        /// <summary>
        /// id объекта, который проходит экспертизу
        /// </summary>
        [XmlAttribute]
        public int idObject;

        /// <summary>
        /// id файла, котоырй проходит экспертизу
        /// </summary>
        [XmlAttribute]
        public int idFile;



        /// <summary>
        /// Parameterless constructor required by XmlSerializer; every field keeps its default, so
        /// string fields are null and ids are 0.
        /// </summary>
        public ExpertiseItem()
        {
        }
    } //class ExpertiseItem
}
