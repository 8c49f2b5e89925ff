-- The library database on PostgreSQL: parameter definitions, their categories, value lists and tables.

CREATE TABLE ParamTypes (
  idType int PRIMARY KEY,
  TypeName varchar(64) NOT NULL,
  TypeCaption varchar(255)
);
INSERT INTO ParamTypes (idType, TypeName, TypeCaption) VALUES
  (1, 'S', 'Строка'), (2, 'I', 'Целое'), (3, 'F', 'Вещественное'),
  (18, 'IEnum', 'Целое из списка'), (19, 'FEnum', 'Вещественное из списка'),
  (22, 'E', 'Целое перечисление'), (23, 'Edbl', 'Вещественное перечисление');

-- A parameter data table: one row per object, a column per parameter ("NAME", "NAME#DEFINED",
-- "NAME#COMMENT"), made by 008's parameter storage build.
CREATE TABLE ParamTables (
  idParamTable serial PRIMARY KEY,
  TableName varchar(255) NOT NULL,
  TableDescription varchar(255)
);

CREATE TABLE ParamDefs (
  idParamDef serial PRIMARY KEY,
  idType int NOT NULL REFERENCES ParamTypes,
  Name varchar(255) NOT NULL,
  Caption varchar(255),
  idParamTable int REFERENCES ParamTables,
  Size int,
  Readonly smallint NOT NULL DEFAULT 0,
  DefaultValue varchar(440),
  DefaultValueComment varchar(1024),
  idDependency int,
  idMeasureUnitBase int,
  idMeasureUnit int,
  Accuracy int,
  ValueType int
);
CREATE UNIQUE INDEX ix_ParamDefs_Name ON ParamDefs (upper(Name));

CREATE TABLE ParamCategory (
  idParamCategory serial PRIMARY KEY,
  Name varchar(255) NOT NULL,
  CategoryOrder int NOT NULL DEFAULT 0
);

CREATE TABLE ParamCategories (
  idParamDef int NOT NULL REFERENCES ParamDefs ON DELETE CASCADE,
  idParamCategory int NOT NULL REFERENCES ParamCategory ON DELETE CASCADE,
  ParamOrder int NOT NULL DEFAULT 0,
  PRIMARY KEY (idParamDef, idParamCategory)
);

CREATE TABLE ParamValues (
  idParamValue serial PRIMARY KEY,
  idParamDef int NOT NULL REFERENCES ParamDefs ON DELETE CASCADE,
  Value varchar(440),
  Comment varchar(1024)
);

CREATE FUNCTION spGetNextParamDefsId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('paramdefs', 'idparamdef', nCount)
$$;
CREATE FUNCTION spGetNextParamCategoryId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('paramcategory', 'idparamcategory', nCount)
$$;
CREATE FUNCTION spGetNextParamValuesId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('paramvalues', 'idparamvalue', nCount)
$$;
GO

-- ==== (issue 21: parameter data tables, ParameterStorageBuild's routines) ====
GO

-- ==== (issue 23: parameter definitions, categories, value lists, dependencies, measure units) ====
GO
