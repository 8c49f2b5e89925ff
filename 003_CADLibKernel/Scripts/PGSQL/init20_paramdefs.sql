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
-- Minimal helpers of the logging triggers ParameterStorageBuild makes (the change log and undo
-- scripts fill them in).
CREATE TABLE ChangeLog (
  dtTimeStamp timestamptz NOT NULL DEFAULT now(),
  idUser int,
  Operation varchar(16),
  ObjectUID uuid,
  ChangeType int,
  TableName varchar(255),
  ColumnName varchar(255),
  OldValue text,
  NewValue text
);

CREATE TABLE UndoParameters (
  ParamDefName varchar(255),
  ObjectUID uuid,
  Value_INT int,
  Value_DBL float8,
  Value_STR varchar,
  Comment text,
  nGroup int
);

CREATE OR REPLACE FUNCTION fnObjectNewDate() RETURNS timestamptz LANGUAGE sql AS $$
  SELECT now()
$$;

CREATE OR REPLACE FUNCTION spGetCurrentUser() RETURNS int LANGUAGE sql AS $$
  SELECT coalesce((SELECT idSysUser FROM SysUsers WHERE lower(Name) = lower(session_user)), 0)
$$;

CREATE OR REPLACE FUNCTION spGetUndoGroup() RETURNS int LANGUAGE sql AS $$
  SELECT NULL::int
$$;

CREATE OR REPLACE FUNCTION IsChangeLogEnabled() RETURNS boolean LANGUAGE sql AS $$
  SELECT coalesce(current_setting('cadlib.disable_triggers', true), '0') <> '1'
$$;

CREATE OR REPLACE FUNCTION fnUndoLogDisabled() RETURNS boolean LANGUAGE sql AS $$
  SELECT coalesce(current_setting('cadlib.disable_undo_log', true), '0') = '1'
$$;

CREATE OR REPLACE FUNCTION spTestTempTableExists(name varchar) RETURNS boolean LANGUAGE sql AS $$
  SELECT to_regclass('pg_temp.' || quote_ident(lower(name))) IS NOT NULL
$$;

-- A parameter data table is made by spCreateParamTableDef; its columns change in two steps:
-- spRemoveAllParamColumns and spAddParameterColumn note what goes ('D') and what comes ('A'),
-- spApplyParamTableChanges does it, moving the values between the table and Parameters_*.
CREATE TABLE ParamTableChanges (
  idParamTable int NOT NULL,
  idParamDef int NOT NULL,
  Change char(1) NOT NULL,
  PRIMARY KEY (idParamTable, idParamDef)
);

CREATE FUNCTION spCreateParamTableDef(tableName varchar, tableCaption varchar, OUT idTable int) LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO ParamTables (TableName, TableDescription) VALUES (tableName, coalesce(tableCaption, tableName)) RETURNING idParamTable INTO idTable;
  EXECUTE format('CREATE TABLE %I (idObject int PRIMARY KEY)', lower(tableName));
END $$;

CREATE FUNCTION spUpdateParamTableDef(idTable int, tableCaption varchar) RETURNS void LANGUAGE sql AS $$
  UPDATE ParamTables SET TableDescription = coalesce(tableCaption, TableDescription) WHERE idParamTable = idTable
$$;

CREATE FUNCTION spRemoveAllParamColumns(idTable int) RETURNS void LANGUAGE sql AS $$
  DELETE FROM ParamTableChanges WHERE idParamTable = idTable;
  INSERT INTO ParamTableChanges (idParamTable, idParamDef, Change) SELECT idTable, idParamDef, 'D' FROM ParamDefs WHERE idParamTable = idTable;
$$;

CREATE FUNCTION spAddParameterColumn(idTable int, idParamDef int) RETURNS void LANGUAGE sql AS $$
  INSERT INTO ParamTableChanges (idParamTable, idParamDef, Change)
  SELECT idTable, D.idParamDef, 'A' FROM ParamDefs D WHERE D.idParamDef = spAddParameterColumn.idParamDef AND D.idParamTable IS DISTINCT FROM idTable
  ON CONFLICT ON CONSTRAINT paramtablechanges_pkey DO NOTHING;
  DELETE FROM ParamTableChanges C WHERE C.idParamTable = idTable AND C.idParamDef = spAddParameterColumn.idParamDef AND C.Change = 'D';
$$;

-- Moves a parameter's values out of its data table into Parameters_* and drops its columns.
CREATE FUNCTION fnParamColumnsDrop(idDef int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE s record; vt varchar;
BEGIN
  SELECT * INTO s FROM fnParamStorage(idDef);
  vt := CASE WHEN s.idType IN (2, 18, 22) THEN 'parameters_int' WHEN s.idType IN (3, 19, 23) THEN 'parameters_dbl' ELSE 'parameters_str' END;
  EXECUTE format('INSERT INTO %I (idObject, idParamDef, Value, Comment) SELECT idObject, $1, %s, %I FROM %I WHERE %I
    ON CONFLICT (idObject, idParamDef) DO UPDATE SET Value = excluded.Value, Comment = excluded.Comment',
    vt, CASE vt WHEN 'parameters_int' THEN format('CAST(CAST(nullif(trim(CAST(%I AS varchar)), '''') AS numeric) AS int)', s.Name)
      WHEN 'parameters_dbl' THEN format('CAST(nullif(trim(CAST(%I AS varchar)), '''') AS float8)', s.Name) ELSE format('CAST(%I AS varchar)', s.Name) END,
    s.Name || '#COMMENT', s.tableName, s.Name || '#DEFINED') USING idDef;
  EXECUTE format('ALTER TABLE %I DROP COLUMN IF EXISTS %I, DROP COLUMN IF EXISTS %I, DROP COLUMN IF EXISTS %I',
    s.tableName, s.Name, s.Name || '#DEFINED', s.Name || '#COMMENT');
  UPDATE ParamDefs SET idParamTable = NULL WHERE idParamDef = idDef;
END $$;

-- Adds a parameter's columns to a data table and moves its values there from Parameters_*.
CREATE FUNCTION fnParamColumnsAdd(idTable int, idDef int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE s record; tbl varchar;
BEGIN
  SELECT * INTO s FROM fnParamStorage(idDef);
  SELECT lower(TableName) INTO tbl FROM ParamTables WHERE idParamTable = idTable;
  EXECUTE format('ALTER TABLE %I ADD COLUMN %I %s, ADD COLUMN %I boolean NOT NULL DEFAULT false, ADD COLUMN %I text',
    tbl, s.Name, CASE WHEN s.idType IN (2, 18) THEN 'int' WHEN s.idType IN (3, 19) THEN 'float8' ELSE 'varchar(4000)' END,
    s.Name || '#DEFINED', s.Name || '#COMMENT');
  EXECUTE format('INSERT INTO %1$I AS T (idObject, %2$I, %3$I, %4$I) SELECT idObject, %5$s, Comment, true FROM %6$I WHERE idParamDef = $1
    ON CONFLICT (idObject) DO UPDATE SET %2$I = excluded.%2$I, %3$I = excluded.%3$I, %4$I = true',
    tbl, s.Name, s.Name || '#COMMENT', s.Name || '#DEFINED',
    CASE WHEN s.idType IN (2, 18) THEN 'CAST(Value AS int)' WHEN s.idType IN (3, 19) THEN 'CAST(Value AS float8)' ELSE 'CAST(Value AS varchar)' END, s.tableName) USING idDef;
  EXECUTE format('INSERT INTO ObjectTablesMap (idObject, idParamTable) SELECT idObject, $1 FROM %I WHERE idParamDef = $2 ON CONFLICT DO NOTHING', s.tableName) USING idTable, idDef;
  EXECUTE format('DELETE FROM %I WHERE idParamDef = $1', s.tableName) USING idDef;
  UPDATE ParamDefs SET idParamTable = idTable WHERE idParamDef = idDef;
END $$;

-- The logging triggers of the table go too: the build that applies the changes makes them again.
CREATE FUNCTION spApplyParamTableChanges(idTable int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE ch record; tbl varchar;
BEGIN
  SELECT lower(TableName) INTO tbl FROM ParamTables WHERE idParamTable = idTable;
  EXECUTE format('DROP TRIGGER IF EXISTS %I ON %I; DROP TRIGGER IF EXISTS %I ON %I; DROP TRIGGER IF EXISTS %I ON %I',
    'tri_' || tbl, tbl, 'trd_' || tbl, tbl, 'tr_' || tbl, tbl);
  FOR ch IN SELECT idParamDef FROM ParamTableChanges WHERE idParamTable = idTable AND Change = 'D' LOOP
    PERFORM fnParamColumnsDrop(ch.idParamDef);
  END LOOP;
  FOR ch IN SELECT C.idParamDef, D.idParamTable FROM ParamTableChanges C JOIN ParamDefs D ON D.idParamDef = C.idParamDef
      WHERE C.idParamTable = idTable AND C.Change = 'A' LOOP
    IF ch.idParamTable IS NOT NULL THEN
      PERFORM fnParamColumnsDrop(ch.idParamDef);
    END IF;
    PERFORM fnParamColumnsAdd(idTable, ch.idParamDef);
  END LOOP;
  DELETE FROM ParamTableChanges WHERE idParamTable = idTable;
END $$;
GO

-- ==== (issue 23: parameter definitions, categories, value lists, dependencies, measure units) ====
GO
