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

-- ==== (parameter data tables, ParameterStorageBuild's routines) ====
-- The helpers of the logging triggers ParameterStorageBuild makes are in init50_changelog and
-- init55_undo.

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

-- ==== (parameter definitions, categories, value lists, dependencies, measure units) ====
-- The kernel's other types (CADLibraryBase ID_TYPE_*), the default category (2, new definitions
-- go there) and the defaults the definitions' readers need.
INSERT INTO ParamTypes (idType, TypeName, TypeCaption) VALUES
  (4, 'Memo', 'Длинная строка'), (5, 'WList', 'Список версий'), (6, 'List', 'Список'), (16, 'Calc', 'Вычисляемый текст');
INSERT INTO ParamCategory (idParamCategory, Name, CategoryOrder) VALUES (1, 'Системные', 0), (2, 'Общие', 1);
SELECT setval(pg_get_serial_sequence('paramcategory', 'idparamcategory'), 2);
ALTER TABLE ParamDefs ALTER DefaultValue SET DEFAULT '', ALTER DefaultValueComment SET DEFAULT '',
  ALTER Accuracy SET DEFAULT -1, ALTER Accuracy SET NOT NULL, ALTER ValueType SET DEFAULT 1, ALTER ValueType SET NOT NULL;

-- Measurements and their units (Coefficient: the unit in base units).
CREATE TABLE Measurements (
  idMeasurement serial PRIMARY KEY,
  SysName varchar(255) NOT NULL,
  Caption varchar(255)
);

CREATE TABLE MeasureUnits (
  idMeasureUnit serial PRIMARY KEY,
  idMeasurement int NOT NULL REFERENCES Measurements ON DELETE CASCADE,
  SysName varchar(255) NOT NULL,
  LongName varchar(255),
  ShortName varchar(64),
  Coefficient float8 NOT NULL DEFAULT 1,
  Comment varchar(1024),
  ToBaseFunction varchar(1024),
  FromBaseFunction varchar(1024)
);
INSERT INTO Measurements (idMeasurement, SysName, Caption) VALUES (1, 'LENGTH', 'Длина'), (2, 'MASS', 'Масса');
INSERT INTO MeasureUnits (idMeasurement, SysName, LongName, ShortName, Coefficient) VALUES
  (1, 'M', 'метр', 'м', 1), (1, 'MM', 'миллиметр', 'мм', 0.001), (2, 'KG', 'килограмм', 'кг', 1), (2, 'T', 'тонна', 'т', 1000);
SELECT setval(pg_get_serial_sequence('measurements', 'idmeasurement'), 2);

-- Dependencies: definitions of one dependency take their values together (ParamDefs.idDependency).
CREATE TABLE Dependencies (
  idDependency serial PRIMARY KEY,
  Name varchar(255) NOT NULL
);

CREATE FUNCTION spCreateDependency(name varchar) RETURNS TABLE (idDepNew int) LANGUAGE sql AS $$
  INSERT INTO Dependencies (Name) VALUES (name) RETURNING idDependency
$$;

CREATE FUNCTION spUpdateDependency(idDep int, name varchar) RETURNS void LANGUAGE sql AS $$
  UPDATE Dependencies SET Name = spUpdateDependency.name WHERE idDependency = idDep
$$;

CREATE FUNCTION spDeleteDependency(idDep int) RETURNS void LANGUAGE sql AS $$
  UPDATE ParamDefs SET idDependency = NULL WHERE idDependency = idDep;
  DELETE FROM Dependencies WHERE idDependency = idDep
$$;

CREATE FUNCTION spSetParamDependency(idDependency int, idParamDef int) RETURNS void LANGUAGE sql AS $$
  UPDATE ParamDefs SET idDependency = nullif(spSetParamDependency.idDependency, 0) WHERE ParamDefs.idParamDef = spSetParamDependency.idParamDef
$$;

-- Per group flags of the parameter categories; a user gets the flags of its groups (any set wins).
CREATE TABLE SysGroupParamCategories (
  idSysGroup int NOT NULL REFERENCES SysGroups ON DELETE CASCADE,
  idParamCategory int NOT NULL REFERENCES ParamCategory ON DELETE CASCADE,
  IsHidden int NOT NULL DEFAULT 0,
  IsReadOnly int NOT NULL DEFAULT 0,
  PRIMARY KEY (idSysGroup, idParamCategory)
);

-- The session's library user (the login's row of SysUsers).
CREATE FUNCTION sysCurrentUserId() RETURNS int LANGUAGE sql STABLE AS $$
  SELECT idSysUser FROM SysUsers WHERE lower(Name) = lower(session_user)
$$;

-- Categories with the session user's flags (NULL where none of its groups has any).
CREATE VIEW ParamCategoryVW AS
  SELECT C.idParamCategory, C.Name, C.CategoryOrder, G.IsReadOnly, G.IsHidden
  FROM ParamCategory C LEFT JOIN (
    SELECT S.idParamCategory, max(S.IsReadOnly) AS IsReadOnly, max(S.IsHidden) AS IsHidden
    FROM SysGroupParamCategories S JOIN SysGroupUsers U ON U.idSysGroup = S.idSysGroup
    WHERE U.idSysUser = sysCurrentUserId() GROUP BY S.idParamCategory) G ON G.idParamCategory = C.idParamCategory;

-- Definitions with the session user's flags of their categories (0/1).
CREATE VIEW ParamDefsVW AS
  SELECT D.idParamDef, D.idType, D.Name, D.Caption, D.idParamTable, D.Size, D.Readonly, D.DefaultValue, D.DefaultValueComment,
    coalesce(F.IsGrpReadOnly, 0) AS IsGrpReadOnly, coalesce(F.IsGrpHidden, 0) AS IsGrpHidden, D.idDependency,
    D.idMeasureUnitBase, D.idMeasureUnit, D.Accuracy, D.ValueType
  FROM ParamDefs D LEFT JOIN (
    SELECT PC.idParamDef, max(C.IsReadOnly) AS IsGrpReadOnly, max(C.IsHidden) AS IsGrpHidden
    FROM ParamCategories PC JOIN ParamCategoryVW C ON C.idParamCategory = PC.idParamCategory GROUP BY PC.idParamDef) F ON F.idParamDef = D.idParamDef;

CREATE FUNCTION spGetParamDefsForTable(idTable int) RETURNS SETOF ParamDefsVW LANGUAGE sql STABLE AS $$
  SELECT * FROM ParamDefsVW WHERE idParamTable = idTable ORDER BY Name
$$;

-- Default values of an object category's parameters, and the columns of its table view.
CREATE TABLE ParametersDefault (
  idObjectCategory int NOT NULL,
  idParamDef int NOT NULL REFERENCES ParamDefs ON DELETE CASCADE,
  Value varchar(440),
  Comment varchar(1024)
);
CREATE INDEX ix_ParametersDefault_idObjectCategory ON ParametersDefault (idObjectCategory);

CREATE TABLE CatTableDefs (
  idObjectCategory int NOT NULL,
  idParamDef int NOT NULL REFERENCES ParamDefs ON DELETE CASCADE,
  ColumnOrder int NOT NULL DEFAULT 0
);
CREATE INDEX ix_CatTableDefs_idObjectCategory ON CatTableDefs (idObjectCategory);

CREATE FUNCTION spCatTableDefAddColumn(idObjectCategory int, idParamDef int, ColumnOrder int) RETURNS void LANGUAGE sql AS $$
  INSERT INTO CatTableDefs (idObjectCategory, idParamDef, ColumnOrder) VALUES ($1, $2, $3)
$$;

-- A definition by name: made, or updated when there is one (Clean = 1 drops its category links,
-- which the caller then adds again). Returns its id.
CREATE FUNCTION spParamDefUpdate(Type int, Name varchar, Caption varchar, Size int, Readonly int, DefaultValue varchar,
    DefaultValueComment varchar, Clean int, idMeasureUnitBase int, idMeasureUnit int, Accuracy int, ValueType int)
  RETURNS TABLE (idParamDef int) LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE id int;
BEGIN
  SELECT D.idParamDef INTO id FROM ParamDefs D WHERE upper(D.Name) = upper(spParamDefUpdate.Name);
  IF id IS NULL THEN
    INSERT INTO ParamDefs (idType, Name, Caption, Size, Readonly, DefaultValue, DefaultValueComment, idMeasureUnitBase, idMeasureUnit, Accuracy, ValueType)
    VALUES ($1, $2, $3, $4, $5, coalesce($6, ''), coalesce($7, ''), $9, $10, coalesce($11, -1), coalesce($12, 1)) RETURNING ParamDefs.idParamDef INTO id;
  ELSE
    UPDATE ParamDefs SET idType = $1, Name = $2, Caption = $3, Size = $4, Readonly = $5, DefaultValue = coalesce($6, ''),
      DefaultValueComment = coalesce($7, ''), idMeasureUnitBase = $9, idMeasureUnit = $10, Accuracy = coalesce($11, -1), ValueType = coalesce($12, 1)
    WHERE ParamDefs.idParamDef = id;
    IF Clean = 1 THEN
      DELETE FROM ParamCategories WHERE ParamCategories.idParamDef = id;
    END IF;
  END IF;
  RETURN QUERY SELECT id;
END $$;

-- Links a definition to the category of that name (any case), made with CategoryOrder when absent.
CREATE FUNCTION spParamDefAddCategory(idParamDef int, CatName varchar, ParamOrder int, CategoryOrder int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE idCat int;
BEGIN
  SELECT C.idParamCategory INTO idCat FROM ParamCategory C WHERE upper(C.Name) = upper(CatName);
  IF idCat IS NULL THEN
    INSERT INTO ParamCategory (Name, CategoryOrder) VALUES (CatName, coalesce($4, 0)) RETURNING idParamCategory INTO idCat;
  END IF;
  INSERT INTO ParamCategories (idParamDef, idParamCategory, ParamOrder) VALUES ($1, idCat, coalesce($3, 0))
  ON CONFLICT ON CONSTRAINT paramcategories_pkey DO UPDATE SET ParamOrder = excluded.ParamOrder;
END $$;

CREATE FUNCTION spParamDefAddValue(idParamDef int, Value varchar, Comment varchar) RETURNS void LANGUAGE sql AS $$
  INSERT INTO ParamValues (idParamDef, Value, Comment) VALUES ($1, $2, $3)
$$;

-- Deletes definitions with the objects' values of them (their list values, category links,
-- category defaults and columns go with them).
CREATE FUNCTION spParamDefsDelete(ids int[]) RETURNS void LANGUAGE sql AS $$
  DELETE FROM Parameters_STR WHERE idParamDef = ANY (ids);
  DELETE FROM Parameters_INT WHERE idParamDef = ANY (ids);
  DELETE FROM Parameters_DBL WHERE idParamDef = ANY (ids);
  DELETE FROM ParamDefs WHERE idParamDef = ANY (ids)
$$;

CREATE FUNCTION spParamDefDelete(name varchar) RETURNS void LANGUAGE sql AS $$
  SELECT spParamDefsDelete(array(SELECT idParamDef FROM ParamDefs WHERE upper(ParamDefs.Name) = upper(spParamDefDelete.name)))
$$;

-- Applies a set of definitions from the session's tables: tt_DeletedParamDefs (deleted ids),
-- tt_ParamDefs (made by name, or updated when updateExisting), their categories
-- tt_ParamDefCategories (made when absent) and value lists tt_ParamDefValues (in nValue order)
-- replacing those of the definitions written that it lists, tt_ParamCategories (made when absent, their order
-- updated when updateExisting); deleteUnusedCategories drops categories left empty, but the
-- system and default ones (1, 2). Without logChanges the change log triggers are off meanwhile.
CREATE FUNCTION spUpdateParamDefs(updateExisting boolean, logChanges boolean, deleteUnusedCategories boolean) RETURNS void LANGUAGE plpgsql AS $$
DECLARE triggers text := current_setting('cadlib.disable_triggers', true); written int[] := '{}'; made int[];
BEGIN
  IF NOT logChanges THEN
    PERFORM set_config('cadlib.disable_triggers', '1', false);
  END IF;
  PERFORM spParamDefsDelete(array(SELECT idParamDef FROM tt_DeletedParamDefs));
  IF updateExisting THEN
    WITH U AS (UPDATE ParamDefs D SET idType = coalesce(T.idType, 1), Caption = T.Caption, Size = T.Size, Readonly = coalesce(T.Readonly, 0),
        DefaultValue = coalesce(T.DefaultValue, ''), DefaultValueComment = coalesce(T.DefaultValueComment, ''), idMeasureUnitBase = T.idMeasureUnitBase,
        idMeasureUnit = T.idMeasureUnit, Accuracy = coalesce(T.Accuracy, -1), ValueType = coalesce(T.ValueType, 1)
      FROM tt_ParamDefs T WHERE upper(T.Name) = upper(D.Name) RETURNING D.idParamDef)
    SELECT coalesce(array_agg(idParamDef), '{}') INTO written FROM U;
  END IF;
  WITH I AS (INSERT INTO ParamDefs (idType, Name, Caption, Size, Readonly, DefaultValue, DefaultValueComment, idMeasureUnitBase, idMeasureUnit, Accuracy, ValueType)
      SELECT coalesce(T.idType, 1), T.Name, T.Caption, T.Size, coalesce(T.Readonly, 0), coalesce(T.DefaultValue, ''), coalesce(T.DefaultValueComment, ''),
        T.idMeasureUnitBase, T.idMeasureUnit, coalesce(T.Accuracy, -1), coalesce(T.ValueType, 1)
      FROM tt_ParamDefs T WHERE NOT EXISTS (SELECT 1 FROM ParamDefs D WHERE upper(D.Name) = upper(T.Name)) RETURNING idParamDef)
  SELECT array_agg(idParamDef) INTO made FROM I;
  written := written || coalesce(made, '{}');
  IF updateExisting THEN
    UPDATE ParamCategory C SET CategoryOrder = T.CategoryOrder FROM tt_ParamCategories T WHERE upper(T.Name) = upper(C.Name) AND T.CategoryOrder IS NOT NULL;
  END IF;
  INSERT INTO ParamCategory (Name, CategoryOrder)
    SELECT DISTINCT ON (upper(T.Name)) T.Name, coalesce(T.CategoryOrder, 0) FROM (
      SELECT Name, CategoryOrder, 0 AS n FROM tt_ParamCategories UNION ALL SELECT CategoryName, CategoryOrder, 1 FROM tt_ParamDefCategories) T
    WHERE NOT EXISTS (SELECT 1 FROM ParamCategory C WHERE upper(C.Name) = upper(T.Name)) ORDER BY upper(T.Name), T.n;
  DELETE FROM ParamCategories WHERE idParamDef = ANY (written);
  INSERT INTO ParamCategories (idParamDef, idParamCategory, ParamOrder)
    SELECT DISTINCT ON (D.idParamDef, C.idParamCategory) D.idParamDef, C.idParamCategory, coalesce(T.ParamOrder, 0)
    FROM tt_ParamDefCategories T JOIN ParamDefs D ON upper(D.Name) = upper(T.ParamName) JOIN ParamCategory C ON upper(C.Name) = upper(T.CategoryName)
    WHERE D.idParamDef = ANY (written);
  DELETE FROM ParamValues WHERE idParamDef = ANY (written)
    AND idParamDef IN (SELECT D.idParamDef FROM tt_ParamDefValues T JOIN ParamDefs D ON upper(D.Name) = upper(T.ParamName));
  INSERT INTO ParamValues (idParamDef, Value, Comment)
    SELECT D.idParamDef, T.Value, T.Comment FROM tt_ParamDefValues T JOIN ParamDefs D ON upper(D.Name) = upper(T.ParamName)
    WHERE D.idParamDef = ANY (written) ORDER BY T.nValue;
  IF deleteUnusedCategories THEN
    DELETE FROM ParamCategory C WHERE NOT EXISTS (SELECT 1 FROM ParamCategories PC WHERE PC.idParamCategory = C.idParamCategory) AND C.idParamCategory > 2;
  END IF;
  PERFORM set_config('cadlib.disable_triggers', coalesce(triggers, '0'), false);
END $$;
GO
