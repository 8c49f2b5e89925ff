-- The library database on PostgreSQL: the core script, run first when the program makes a new library.
-- Names are unquoted (folded to lower case); a routine's parameter names are those its callers give.
-- Each batch ends at a GO line.

CREATE EXTENSION IF NOT EXISTS "uuid-ossp";
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'cadlib_user_role') THEN
    CREATE ROLE cadlib_user_role;
  END IF;
END $$;
-- The library's users work on its tables and sequences, those made later included.
ALTER DEFAULT PRIVILEGES IN SCHEMA public GRANT ALL ON TABLES TO cadlib_user_role;
ALTER DEFAULT PRIVILEGES IN SCHEMA public GRANT ALL ON SEQUENCES TO cadlib_user_role;
GO

-- Ids: each table's id column is a serial; spGetNext<Table>Id reserves nCount ids of it and
-- returns the last one.
CREATE FUNCTION spReserveIds(tbl varchar, col varchar, nCount int) RETURNS bigint LANGUAGE sql AS $$
  SELECT setval(pg_get_serial_sequence(tbl, col), nextval(pg_get_serial_sequence(tbl, col)) + greatest(nCount, 1) - 1)
$$;
GO

-- ==== Database properties, users and sessions ====

CREATE TABLE DbInfo (
  DBPROPERTY varchar(255) NOT NULL PRIMARY KEY,
  DBPROPValue varchar
);

CREATE FUNCTION spSetDbInfo(key varchar, value varchar) RETURNS void LANGUAGE sql AS $$
  INSERT INTO DbInfo (DBPROPERTY, DBPROPValue) VALUES (key, value)
  ON CONFLICT (DBPROPERTY) DO UPDATE SET DBPROPValue = excluded.DBPROPValue
$$;

CREATE FUNCTION spClearDbInfo(key varchar) RETURNS void LANGUAGE sql AS $$
  DELETE FROM DbInfo WHERE DBPROPERTY = key
$$;

CREATE TABLE SysUsers (
  idSysUser serial PRIMARY KEY,
  Name varchar(255) NOT NULL,
  Alias varchar(255),
  Mail varchar(255)
);
CREATE UNIQUE INDEX ix_SysUsers_Name ON SysUsers (lower(Name));

CREATE TABLE SysGroups (
  idSysGroup serial PRIMARY KEY,
  SysName varchar(255) NOT NULL,
  Caption varchar(255),
  IsActiveDirectoryGroup boolean NOT NULL DEFAULT false
);

CREATE TABLE SysGroupUsers (
  idSysGroup int NOT NULL REFERENCES SysGroups ON DELETE CASCADE,
  idSysUser int NOT NULL REFERENCES SysUsers ON DELETE CASCADE,
  PRIMARY KEY (idSysGroup, idSysUser)
);

-- Roles are the users' rights: role n gives right n (1 administrate, 10 information security).
CREATE TABLE SysRoles (
  idSysRole serial PRIMARY KEY,
  Name varchar(255) NOT NULL,
  Caption varchar(255)
);
INSERT INTO SysRoles (idSysRole, Name, Caption) VALUES (1, 'ADMINISTRATOR', 'Администратор'), (10, 'INFOSEC', 'Администратор информационной безопасности');
SELECT setval(pg_get_serial_sequence('sysroles', 'idsysrole'), 17);

CREATE TABLE SysUserRoles (
  idSysUser int NOT NULL REFERENCES SysUsers ON DELETE CASCADE,
  idSysRole int NOT NULL REFERENCES SysRoles ON DELETE CASCADE,
  PRIMARY KEY (idSysUser, idSysRole)
);

CREATE TABLE SysStatuses (
  idSysStatus int PRIMARY KEY,
  Caption varchar(255) NOT NULL
);
INSERT INTO SysStatuses (idSysStatus, Caption) VALUES (1, 'Стандарт'), (2, 'Утверждён'), (3, 'В работе');

CREATE TABLE UserProperties (
  idSysUser int NOT NULL REFERENCES SysUsers ON DELETE CASCADE,
  PropertyName varchar(255) NOT NULL,
  Value varchar(1023),
  PRIMARY KEY (idSysUser, PropertyName)
);
GO

-- The session's user: the login's row of SysUsers, registered on first use when asked (the first
-- user of a library becomes its administrator). The session's temp table CadLibUser gets the user
-- (nGroup 0) and its groups.
CREATE FUNCTION sysOpenSessionUser(bRegister boolean, OUT userId int, OUT userName varchar) LANGUAGE plpgsql AS $$
BEGIN
  SELECT U.idSysUser, coalesce(U.Alias, U.Name) INTO userId, userName FROM SysUsers U WHERE lower(U.Name) = lower(session_user);
  IF userId IS NULL AND bRegister THEN
    INSERT INTO SysUsers (Name) VALUES (session_user) RETURNING idSysUser, Name INTO userId, userName;
    IF NOT EXISTS (SELECT 1 FROM SysUserRoles) THEN
      INSERT INTO SysUserRoles (idSysUser, idSysRole) VALUES (userId, 1);
    END IF;
  END IF;
  userId := coalesce(userId, 0);
  userName := coalesce(userName, session_user);
  DELETE FROM CadLibUser;
  INSERT INTO CadLibUser (idUser, nGroup) VALUES (userId, 0);
  INSERT INTO CadLibUser (idUser, nGroup) SELECT userId, idSysGroup FROM SysGroupUsers WHERE idSysUser = userId;
END $$;

CREATE FUNCTION sysOpenSession(OUT userId int, OUT userName varchar) LANGUAGE sql AS $$
  SELECT * FROM sysOpenSessionUser(true)
$$;

CREATE FUNCTION sysOpenSessionNoReg(OUT userId int, OUT userName varchar) LANGUAGE sql AS $$
  SELECT * FROM sysOpenSessionUser(false)
$$;

CREATE FUNCTION sysCloseSession() RETURNS void LANGUAGE sql AS $$
  DROP TABLE IF EXISTS CadLibUser
$$;

-- Rights nFirstRight..nLastRight of a user as bits (right n is bit n - nFirstRight).
CREATE FUNCTION sysUserCheckPermissionRange(dbuser int, nFirstRight int, nLastRight int, OUT nRights bigint) LANGUAGE sql AS $$
  SELECT coalesce(sum(1::bigint << (idSysRole - nFirstRight)), 0)::bigint FROM SysUserRoles
  WHERE idSysUser = dbuser AND idSysRole BETWEEN nFirstRight AND nLastRight
$$;

-- A library user: a login in cadlib_user_role (with a password, or none for an OS account) and its
-- row of SysUsers; returns the user's id.
CREATE FUNCTION sysUserAdd(dbuser varchar, password varchar, is_windows_user boolean) RETURNS TABLE (idSysUser int) LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = dbuser) THEN
    IF is_windows_user THEN
      EXECUTE format('CREATE ROLE %I LOGIN IN ROLE cadlib_user_role', dbuser);
    ELSE
      EXECUTE format('CREATE ROLE %I LOGIN PASSWORD %L IN ROLE cadlib_user_role', dbuser, password);
    END IF;
  END IF;
  INSERT INTO SysUsers (Name) SELECT dbuser WHERE NOT EXISTS (SELECT 1 FROM SysUsers U WHERE lower(U.Name) = lower(dbuser));
  RETURN QUERY SELECT U.idSysUser FROM SysUsers U WHERE lower(U.Name) = lower(dbuser);
END $$;

-- An internet user has no login of its own: only its row of SysUsers and its password.
CREATE TABLE SysInetUsers (
  idSysUser int PRIMARY KEY REFERENCES SysUsers ON DELETE CASCADE,
  PasswordHash varchar(64) NOT NULL
);

CREATE FUNCTION sysInetUserAdd(dbuser varchar, dbpwd varchar) RETURNS TABLE (idSysUser int) LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE id int;
BEGIN
  SELECT U.idSysUser INTO id FROM SysUsers U WHERE lower(U.Name) = lower(dbuser);
  IF id IS NULL THEN
    INSERT INTO SysUsers (Name) VALUES (dbuser) RETURNING SysUsers.idSysUser INTO id;
  END IF;
  INSERT INTO SysInetUsers (idSysUser, PasswordHash) VALUES (id, md5(dbpwd))
  ON CONFLICT (idSysUser) DO UPDATE SET PasswordHash = excluded.PasswordHash;
  RETURN QUERY SELECT id;
END $$;

-- Drops a library user: its row of SysUsers, and its login when it is a library login.
CREATE FUNCTION sysUserDrop(dbuser int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE login varchar;
BEGIN
  DELETE FROM SysUsers WHERE idSysUser = dbuser RETURNING Name INTO login;
  IF login <> session_user AND EXISTS (SELECT 1 FROM pg_auth_members M JOIN pg_roles R ON R.oid = M.member
      JOIN pg_roles G ON G.oid = M.roleid WHERE R.rolname = login AND G.rolname = 'cadlib_user_role') THEN
    EXECUTE format('DROP ROLE IF EXISTS %I', login);
  END IF;
END $$;
GO

-- ==== Object categories ====

CREATE TABLE ObjectCategories (
  idObjectCategory serial PRIMARY KEY,
  Name varchar(255) NOT NULL,
  Caption varchar(255),
  idIcon int,
  IsNameCalculated smallint NOT NULL DEFAULT 0,
  NameFormula varchar
);
CREATE UNIQUE INDEX ix_ObjectCategories_Name ON ObjectCategories (upper(Name));

CREATE FUNCTION spGetNextObjectCategoriesId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('objectcategories', 'idobjectcategory', nCount)
$$;
GO

-- ==== Objects and their parameter values ====

CREATE TABLE Objects (
  idObject serial PRIMARY KEY,
  idParentObject int,
  idObjectCategory int,
  Name varchar(255) NOT NULL,
  idSysStatus int,
  idSysUser int,
  ModifiedDate timestamp DEFAULT now(),
  idElementLocal int,
  UID uuid NOT NULL DEFAULT uuid_generate_v4(),
  nElementOrder int DEFAULT 0,
  Tag int
);
CREATE UNIQUE INDEX ix_Objects_UID ON Objects (UID);
CREATE INDEX ix_Objects_idParentObject ON Objects (idParentObject);

CREATE FUNCTION spGetNextObjectsId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('objects', 'idobject', nCount)
$$;

CREATE TABLE Parameters_STR (
  idObject int NOT NULL,
  idParamDef int NOT NULL,
  Value varchar(448),
  Comment text,
  PRIMARY KEY (idObject, idParamDef)
);

CREATE TABLE Parameters_INT (
  idObject int NOT NULL,
  idParamDef int NOT NULL,
  Value int,
  Comment text,
  PRIMARY KEY (idObject, idParamDef)
);

CREATE TABLE Parameters_DBL (
  idObject int NOT NULL,
  idParamDef int NOT NULL,
  Value float8,
  Comment text,
  PRIMARY KEY (idObject, idParamDef)
);
GO

-- ==== (objects and parameter values) ====
-- Every object ever made keeps its row here (UID, isDeleted 1 once deleted), kept by the
-- triggers of Objects; the logging triggers and the exchange read deleted objects' UIDs here.
CREATE TABLE ObjectsShadow (
  idObject int PRIMARY KEY,
  UID uuid NOT NULL,
  isDeleted int NOT NULL DEFAULT 0
);

CREATE FUNCTION tfObjectsShadow() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF TG_OP = 'DELETE' THEN
    UPDATE ObjectsShadow SET isDeleted = 1 WHERE idObject = OLD.idObject;
  ELSE
    INSERT INTO ObjectsShadow (idObject, UID) VALUES (NEW.idObject, NEW.UID)
    ON CONFLICT (idObject) DO UPDATE SET UID = excluded.UID, isDeleted = 0;
  END IF;
  RETURN NULL;
END $$;

CREATE TRIGGER trObjectsShadow AFTER INSERT OR DELETE OR UPDATE OF idObject, UID ON Objects
  FOR EACH ROW EXECUTE PROCEDURE tfObjectsShadow();

-- The parameter data tables an object has a row in.
CREATE TABLE ObjectTablesMap (
  idObject int NOT NULL,
  idParamTable int NOT NULL,
  PRIMARY KEY (idObject, idParamTable)
);

-- Deletes the rows of the library's tables that refer to the objects (columns idObject,
-- idObject1, idObject2): their values, files' links, directories' and relations' links.
CREATE FUNCTION fnPurgeObjectRows(ids int[]) RETURNS void LANGUAGE plpgsql AS $$
DECLARE col record;
BEGIN
  FOR col IN SELECT C.table_name, C.column_name FROM information_schema.columns C
      JOIN information_schema.tables T ON T.table_schema = C.table_schema AND T.table_name = C.table_name
      WHERE C.table_schema = current_schema() AND T.table_type = 'BASE TABLE'
        AND C.column_name IN ('idobject', 'idobject1', 'idobject2') AND C.table_name NOT IN ('objects', 'objectsshadow') LOOP
    EXECUTE format('DELETE FROM %I WHERE %I = ANY ($1)', col.table_name, col.column_name) USING ids;
  END LOOP;
END $$;

-- Deleting objects deletes their subtrees and what refers to them; ObjectsShadow keeps them,
-- marked deleted, until spCleanObjects.
CREATE FUNCTION fnDeleteObjectTrees(roots int[]) RETURNS void LANGUAGE plpgsql AS $$
DECLARE ids int[];
BEGIN
  WITH RECURSIVE T(id) AS (
    SELECT O.idObject FROM Objects O WHERE O.idObject = ANY (roots)
    UNION SELECT O.idObject FROM Objects O JOIN T ON O.idParentObject = T.id)
  SELECT array_agg(id) INTO ids FROM T;
  PERFORM fnPurgeObjectRows(ids);
  DELETE FROM Objects WHERE idObject = ANY (ids);
END $$;

CREATE FUNCTION objDelete(idObject int) RETURNS void LANGUAGE sql AS $$
  SELECT fnDeleteObjectTrees(ARRAY[idObject])
$$;

-- Deletes the subtrees of the roots in the session's tt_DeletedRootObjects; returns the roots deleted.
CREATE FUNCTION spDeleteObjects() RETURNS TABLE (idObject int) LANGUAGE plpgsql AS $$
DECLARE roots int[];
BEGIN
  roots := ARRAY(SELECT DISTINCT O.idObject FROM Objects O JOIN tt_DeletedRootObjects R ON R.idObject = O.idObject);
  PERFORM fnDeleteObjectTrees(roots);
  RETURN QUERY SELECT unnest(roots);
END $$;

-- Purges what still refers to deleted objects, then their rows of ObjectsShadow.
CREATE FUNCTION spCleanObjects() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  PERFORM fnPurgeObjectRows(ARRAY(SELECT idObject FROM ObjectsShadow WHERE isDeleted = 1));
  DELETE FROM ObjectsShadow WHERE isDeleted = 1;
END $$;

-- Makes an object and its subobjects standard (status 1); given idUser, only those of that user.
CREATE FUNCTION objApprove(idObject int, idUser int DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  WITH RECURSIVE T(id) AS (
    SELECT idObject UNION SELECT O.idObject FROM Objects O JOIN T ON O.idParentObject = T.id)
  UPDATE Objects SET idSysStatus = 1
  WHERE Objects.idObject IN (SELECT id FROM T) AND (idUser IS NULL OR Objects.idSysUser = idUser);
END $$;

-- Where a parameter's values live: its data table (one row per object, columns "NAME",
-- "NAME#DEFINED", "NAME#COMMENT") or Parameters_INT (types 2, 18, 22), _DBL (3, 19, 23), _STR;
-- castFmt turns the text of a value into the column's type.
CREATE FUNCTION fnParamStorage(idDef int, OUT idType int, OUT Name varchar, OUT idParamTable int, OUT tableName varchar, OUT castFmt varchar)
LANGUAGE plpgsql AS $$
BEGIN
  SELECT D.idType, D.Name, D.idParamTable, lower(T.TableName) INTO idType, Name, idParamTable, tableName
  FROM ParamDefs D LEFT JOIN ParamTables T ON T.idParamTable = D.idParamTable WHERE D.idParamDef = idDef;
  IF NOT FOUND THEN
    RAISE EXCEPTION 'Нет определения параметра %', idDef;
  END IF;
  IF idParamTable IS NULL THEN
    tableName := CASE WHEN idType IN (2, 18, 22) THEN 'parameters_int' WHEN idType IN (3, 19, 23) THEN 'parameters_dbl' ELSE 'parameters_str' END;
  END IF;
  -- Numbers may come with a decimal comma; an empty one is no value.
  castFmt := CASE WHEN tableName = 'parameters_int' OR idParamTable IS NOT NULL AND idType IN (2, 18)
      THEN 'CAST(CAST(nullif(trim(replace(%s, '','', ''.'')), '''') AS numeric) AS int)'
    WHEN tableName = 'parameters_dbl' OR idParamTable IS NOT NULL AND idType IN (3, 19)
      THEN 'CAST(nullif(trim(replace(%s, '','', ''.'')), '''') AS float8)'
    ELSE '%s' END;
END $$;

CREATE FUNCTION fnParamDefByName(paramName varchar) RETURNS int LANGUAGE plpgsql AS $$
DECLARE id int;
BEGIN
  SELECT idParamDef INTO id FROM ParamDefs WHERE upper(Name) = upper(paramName);
  IF id IS NULL THEN
    RAISE EXCEPTION 'Нет определения параметра %', paramName;
  END IF;
  RETURN id;
END $$;

-- Sets the value and/or the comment (as asked) of a parameter of an object.
CREATE FUNCTION fnSetParameter(idObj int, idDef int, bValue boolean, val varchar, bComment boolean, cmt varchar) RETURNS void LANGUAGE plpgsql AS $$
DECLARE s record;
BEGIN
  SELECT * INTO s FROM fnParamStorage(idDef);
  IF s.idParamTable IS NULL THEN
    EXECUTE format('INSERT INTO %I AS T (idObject, idParamDef, Value, Comment) VALUES ($1, $2, CASE WHEN $3 THEN %s END, CASE WHEN $5 THEN $6 END)
      ON CONFLICT (idObject, idParamDef) DO UPDATE SET Value = CASE WHEN $3 THEN excluded.Value ELSE T.Value END,
      Comment = CASE WHEN $5 THEN excluded.Comment ELSE T.Comment END', s.tableName, format(s.castFmt, '$4'))
    USING idObj, idDef, bValue, val, bComment, cmt;
  ELSE
    EXECUTE format('INSERT INTO %1$I AS T (idObject, %2$I, %3$I, %4$I) VALUES ($1, CASE WHEN $2 THEN %5$s END, CASE WHEN $4 THEN $5 END, true)
      ON CONFLICT (idObject) DO UPDATE SET %2$I = CASE WHEN $2 THEN excluded.%2$I WHEN T.%4$I THEN T.%2$I END,
      %3$I = CASE WHEN $4 THEN excluded.%3$I WHEN T.%4$I THEN T.%3$I END, %4$I = true',
      s.tableName, s.Name, s.Name || '#COMMENT', s.Name || '#DEFINED', format(s.castFmt, '$3'))
    USING idObj, bValue, val, bComment, cmt;
    INSERT INTO ObjectTablesMap (idObject, idParamTable) VALUES (idObj, s.idParamTable) ON CONFLICT DO NOTHING;
  END IF;
END $$;

CREATE FUNCTION fnDeleteParameter(idObj int, idDef int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE s record;
BEGIN
  SELECT * INTO s FROM fnParamStorage(idDef);
  IF s.idParamTable IS NULL THEN
    EXECUTE format('DELETE FROM %I WHERE idObject = $1 AND idParamDef = $2', s.tableName) USING idObj, idDef;
  ELSE
    EXECUTE format('UPDATE %I SET %I = NULL, %I = NULL, %I = false WHERE idObject = $1', s.tableName, s.Name, s.Name || '#COMMENT', s.Name || '#DEFINED') USING idObj;
  END IF;
END $$;

CREATE FUNCTION spSetObjectParameterValueById(idObject int, idParamDef int, value varchar) RETURNS void LANGUAGE sql AS $$
  SELECT fnSetParameter(idObject, idParamDef, true, value, false, NULL)
$$;

CREATE FUNCTION spSetObjectParameterValueByName(idObject int, paramName varchar, value varchar) RETURNS void LANGUAGE sql AS $$
  SELECT fnSetParameter(idObject, fnParamDefByName(paramName), true, value, false, NULL)
$$;

-- The callers' values are objects: numbers come as numbers.
CREATE FUNCTION spSetObjectParameterValueById(idObject int, idParamDef int, value float8) RETURNS void LANGUAGE sql AS $$
  SELECT fnSetParameter(idObject, idParamDef, true, CAST(value AS varchar), false, NULL)
$$;

CREATE FUNCTION spSetObjectParameterValueByName(idObject int, paramName varchar, value float8) RETURNS void LANGUAGE sql AS $$
  SELECT fnSetParameter(idObject, fnParamDefByName(paramName), true, CAST(value AS varchar), false, NULL)
$$;

-- The parameter is named by paramName or (as one caller names it) by idParamDef.
CREATE FUNCTION spSetObjectParameterComment(idObject int, paramName varchar DEFAULT NULL, comment varchar DEFAULT NULL, idParamDef varchar DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  SELECT fnSetParameter(idObject, fnParamDefByName(coalesce(paramName, idParamDef)), false, NULL, true, comment)
$$;

-- For the objects of the session's tt_OBJECT_MODIFY_DATA: the value unless null, the comment unless null.
CREATE FUNCTION spSetMultiObjectParameterValueById(idParamDef int, value varchar, comment varchar) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  PERFORM fnSetParameter(M.idObject, idParamDef, value IS NOT NULL, value, comment IS NOT NULL, comment) FROM tt_OBJECT_MODIFY_DATA M;
END $$;

-- Gives an object the parameter with its default value and comment, unless it has it already.
CREATE FUNCTION spAddObjectParameter(idObject int, idParamDef int) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE s record; has boolean;
BEGIN
  SELECT * INTO s FROM fnParamStorage(idParamDef);
  IF s.idParamTable IS NULL THEN
    EXECUTE format('SELECT EXISTS (SELECT 1 FROM %I WHERE idObject = $1 AND idParamDef = $2)', s.tableName) INTO has USING idObject, idParamDef;
  ELSE
    EXECUTE format('SELECT EXISTS (SELECT 1 FROM %I WHERE idObject = $1 AND %I)', s.tableName, s.Name || '#DEFINED') INTO has USING idObject;
  END IF;
  IF NOT has THEN
    PERFORM fnSetParameter(idObject, idParamDef, true, D.DefaultValue, true, D.DefaultValueComment) FROM ParamDefs D WHERE D.idParamDef = spAddObjectParameter.idParamDef;
  END IF;
END $$;

CREATE FUNCTION spDelObjectParameterById(idObject int, idParamDef int) RETURNS void LANGUAGE sql AS $$
  SELECT fnDeleteParameter(idObject, idParamDef)
$$;

CREATE FUNCTION spDelObjectParameterByName(idObject int, paramName varchar) RETURNS void LANGUAGE sql AS $$
  SELECT fnDeleteParameter(idObject, fnParamDefByName(paramName))
$$;

-- Deletes the parameters of the session's tt_InputParamDef from the objects of tt_InputObjects.
CREATE FUNCTION spDeleteObjectParametersMOMP() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  PERFORM fnDeleteParameter(O.idObject, P.idParamDef) FROM tt_InputObjects O CROSS JOIN tt_InputParamDef P;
END $$;

CREATE FUNCTION spDeleteAllParameters(idObject int) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE tb record;
BEGIN
  DELETE FROM Parameters_STR P WHERE P.idObject = idObject;
  DELETE FROM Parameters_INT P WHERE P.idObject = idObject;
  DELETE FROM Parameters_DBL P WHERE P.idObject = idObject;
  FOR tb IN SELECT lower(T.TableName) AS name FROM ParamTables T JOIN ObjectTablesMap M ON M.idParamTable = T.idParamTable WHERE M.idObject = idObject LOOP
    EXECUTE format('DELETE FROM %I WHERE idObject = $1', tb.name) USING idObject;
  END LOOP;
  DELETE FROM ObjectTablesMap M WHERE M.idObject = idObject;
END $$;

-- Removes the parameters of an object, then the object (objDelete takes them with it).
CREATE FUNCTION spCleanupParameters(idObject int) RETURNS void LANGUAGE sql AS $$
  SELECT objDelete(idObject);
$$;

-- The first object whose string parameter has the value (0 for none), and the reverse ('' for none).
CREATE FUNCTION spGetObjectIdFromParamValue_STR(param_name varchar, param_value varchar, OUT id_object int) LANGUAGE plpgsql AS $$
BEGIN
  SELECT coalesce(min(P.idObject), 0) INTO id_object FROM Parameters_STR P JOIN ParamDefs D ON D.idParamDef = P.idParamDef
  WHERE upper(D.Name) = upper(param_name) AND P.Value = param_value;
END $$;

CREATE FUNCTION spGetParamValueFromObjectId_STR(id_object int, param_name varchar, OUT param_value text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT coalesce(max(P.Value), '') INTO param_value FROM Parameters_STR P JOIN ParamDefs D ON D.idParamDef = P.idParamDef
  WHERE P.idObject = id_object AND upper(D.Name) = upper(param_name);
END $$;
GO

-- ==== (categories, icons, applications, publications, relation types and links) ====
-- The system categories: structure data (the building and project hierarchies) and miscellany.
INSERT INTO ObjectCategories (idObjectCategory, Name, Caption) VALUES (1, 'structure_data', 'Структурные данные'), (2, 'misc', 'Разное');
SELECT setval(pg_get_serial_sequence('objectcategories', 'idobjectcategory'), 2);

-- Icons of categories and relation types: a 16x16 and a 32x32 image.
CREATE TABLE Icons (
  idIcon serial PRIMARY KEY,
  Name varchar(255),
  ImageSmall bytea,
  ImageLarge bytea
);

CREATE FUNCTION spGetNextIconsId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('icons', 'idicon', nCount)
$$;

-- Applications (Name upper-cased by the kernel) and their commands for the object categories.
CREATE TABLE Applications (
  idApplication serial PRIMARY KEY,
  Name varchar(255) NOT NULL,
  Caption varchar(255),
  ExportCmd varchar(1024)
);

CREATE FUNCTION spGetNextApplicationsId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('applications', 'idapplication', nCount)
$$;

CREATE TABLE ObjectApplications (
  idApplication int NOT NULL REFERENCES Applications,
  idObjectCategory int NOT NULL,
  InsertCmd varchar(1024),
  ApplyCmd varchar(1024),
  PRIMARY KEY (idApplication, idObjectCategory)
);

-- Publications of files and objects (state 1 when made).
CREATE TABLE Publications (
  idPublication serial PRIMARY KEY,
  idSysUser int,
  Name varchar(255),
  idPublicationState int NOT NULL DEFAULT 1,
  idFile int,
  idObject int
);

CREATE FUNCTION spGetNextPublicationsId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('publications', 'idpublication', nCount)
$$;

-- Relation types of object links; LinkType1/2 (0/1) say whether the link is hard on either side.
CREATE TABLE ObjectsRelationTypes (
  idRelationType serial PRIMARY KEY,
  Name varchar(255) NOT NULL,
  Caption varchar(255),
  LinkType1 smallint NOT NULL DEFAULT 0,
  LinkType2 smallint NOT NULL DEFAULT 0,
  idIcon int
);
CREATE UNIQUE INDEX ix_ObjectsRelationTypes_Name ON ObjectsRelationTypes (upper(Name));

CREATE FUNCTION spGetNextObjectsRelationTypesId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('objectsrelationtypes', 'idrelationtype', nCount)
$$;

-- Links are written to ObjectsRelationsShadow and read from ObjectsRelations: object 1 is put
-- into (or goes to) object 2 ("X to Y": idObject1 = X, idObject2 = Y).
CREATE TABLE ObjectsRelationsShadow (
  idObject1 int NOT NULL,
  idObject2 int NOT NULL,
  idRelType int NOT NULL REFERENCES ObjectsRelationTypes,
  PRIMARY KEY (idObject1, idObject2, idRelType)
);
CREATE INDEX ix_ObjectsRelationsShadow_idObject2 ON ObjectsRelationsShadow (idObject2);

CREATE VIEW ObjectsRelations AS
  SELECT idObject1, idObject2, idRelType FROM ObjectsRelationsShadow;

-- An object and everything below it: its subobjects and, when a relation type is named, the
-- objects its links of that type go to (idObject1 -> idObject2), and so on down.
CREATE FUNCTION spGetObjectHierarchyEx(nIdObject int, strRelTypeName varchar DEFAULT NULL) RETURNS TABLE (idObject int) LANGUAGE sql STABLE AS $$
  WITH RECURSIVE H(id) AS (
    SELECT nIdObject
    UNION
    SELECT E.id FROM H JOIN (
      SELECT O.idParentObject AS up, O.idObject AS id FROM Objects O
      UNION ALL
      SELECT R.idObject1, R.idObject2 FROM ObjectsRelations R JOIN ObjectsRelationTypes T ON T.idRelationType = R.idRelType
      WHERE upper(T.Name) = upper(strRelTypeName)) E ON E.up = H.id
  ) SELECT id FROM H
$$;
GO

-- ==== (3D data, lands, presence, chat, expertise, object-tree export) ====
-- 3D data. A shape (Graphics) places a mesh in the model: its axes and position, and the extents
-- of the placed mesh. A mesh keeps its base point and its own extents (Min, Max: in its own axes);
-- its coarser levels are in LoDetailMesh.
CREATE TABLE Mesh (
  idMesh serial PRIMARY KEY,
  Mesh bytea,
  Base_X float8 NOT NULL DEFAULT 0, Base_Y float8 NOT NULL DEFAULT 0, Base_Z float8 NOT NULL DEFAULT 0,
  Min_X float8 NOT NULL DEFAULT 0, Min_Y float8 NOT NULL DEFAULT 0, Min_Z float8 NOT NULL DEFAULT 0,
  Max_X float8 NOT NULL DEFAULT 0, Max_Y float8 NOT NULL DEFAULT 0, Max_Z float8 NOT NULL DEFAULT 0,
  ModifiedDate timestamp NOT NULL DEFAULT now()
);

CREATE TABLE LoDetailMesh (
  idMesh int NOT NULL,
  nLevel int NOT NULL,
  Data bytea,
  ModifiedDate timestamp NOT NULL DEFAULT now(),
  PRIMARY KEY (idMesh, nLevel)
);

CREATE TABLE Graphics (
  idGraphics serial PRIMARY KEY,
  idObject int,
  idMesh int,
  ExtMin_X float8 NOT NULL, ExtMin_Y float8 NOT NULL, ExtMin_Z float8 NOT NULL,
  ExtMax_X float8 NOT NULL, ExtMax_Y float8 NOT NULL, ExtMax_Z float8 NOT NULL,
  XAxis_X float8 NOT NULL DEFAULT 1, XAxis_Y float8 NOT NULL DEFAULT 0, XAxis_Z float8 NOT NULL DEFAULT 0,
  YAxis_X float8 NOT NULL DEFAULT 0, YAxis_Y float8 NOT NULL DEFAULT 1, YAxis_Z float8 NOT NULL DEFAULT 0,
  ZAxis_X float8 NOT NULL DEFAULT 0, ZAxis_Y float8 NOT NULL DEFAULT 0, ZAxis_Z float8 NOT NULL DEFAULT 1,
  Position_X float8 NOT NULL DEFAULT 0, Position_Y float8 NOT NULL DEFAULT 0, Position_Z float8 NOT NULL DEFAULT 0,
  Color int, ColorBlock int, ColorLayer int,
  ModifiedDate timestamp NOT NULL DEFAULT now()
);
CREATE INDEX ix_Graphics_idObject ON Graphics (idObject);
CREATE INDEX ix_Graphics_idMesh ON Graphics (idMesh);

-- The shapes of the objects the filter (SQL after "from Objects O") selects, or without a filter
-- those whose extents meet the volume, and the bytes of their distinct meshes of that level.
CREATE FUNCTION spCountShapesSize(idUser int, idSession int, filter text,
    volume_minX float8, volume_minY float8, volume_minZ float8, volume_maxX float8, volume_maxY float8, volume_maxZ float8,
    detalizationLevel int, OUT cnt int, OUT datasize int) LANGUAGE plpgsql AS $$
BEGIN
  EXECUTE 'SELECT count(*)::int, coalesce(sum(size) FILTER (WHERE n = 1), 0)::int FROM (SELECT octet_length('
    || CASE WHEN detalizationLevel = 0 THEN 'M.Mesh) size, row_number() OVER (PARTITION BY M.idMesh) n FROM Graphics S JOIN Mesh M ON M.idMesh = S.idMesh'
       ELSE 'M.Data) size, row_number() OVER (PARTITION BY M.idMesh) n FROM Graphics S JOIN LoDetailMesh M ON M.idMesh = S.idMesh AND M.nLevel = $7' END
    || CASE WHEN coalesce(filter, '') <> '' THEN ' WHERE S.idObject IN (SELECT O.idObject FROM Objects O ' || filter || ')'
       ELSE ' WHERE S.ExtMax_X >= $1 AND S.ExtMin_X <= $4 AND S.ExtMax_Y >= $2 AND S.ExtMin_Y <= $5 AND S.ExtMax_Z >= $3 AND S.ExtMin_Z <= $6' END
    || ') X'
  INTO cnt, datasize USING volume_minX, volume_minY, volume_minZ, volume_maxX, volume_maxY, volume_maxZ, detalizationLevel;
END $$;

-- The extents of a mesh placed at the origin point with the given axes: those of its own
-- extents' corners (zeros for an unknown mesh).
CREATE FUNCTION spGetTransformedExtents(nMeshId int, ptOriginX float8, ptOriginY float8, ptOriginZ float8,
    vtXx float8, vtXy float8, vtXz float8, vtYx float8, vtYy float8, vtYz float8, vtZx float8, vtZy float8, vtZz float8,
    OUT ptMinX float8, OUT ptMinY float8, OUT ptMinZ float8, OUT ptMaxX float8, OUT ptMaxY float8, OUT ptMaxZ float8) LANGUAGE sql AS $$
  SELECT coalesce(min(X), 0), coalesce(min(Y), 0), coalesce(min(Z), 0), coalesce(max(X), 0), coalesce(max(Y), 0), coalesce(max(Z), 0)
  FROM (SELECT ptOriginX + x * vtXx + y * vtYx + z * vtZx X, ptOriginY + x * vtXy + y * vtYy + z * vtZy Y, ptOriginZ + x * vtXz + y * vtYz + z * vtZz Z
    FROM Mesh M CROSS JOIN LATERAL (VALUES (M.Min_X), (M.Max_X)) CX(x) CROSS JOIN LATERAL (VALUES (M.Min_Y), (M.Max_Y)) CY(y)
      CROSS JOIN LATERAL (VALUES (M.Min_Z), (M.Max_Z)) CZ(z)
    WHERE M.idMesh = nMeshId) C
$$;

-- Copies the shapes of one object to another, moved by the vector; a row per new shape.
CREATE FUNCTION spCopyMovedShapes(idObjectSour int, idObjectDest int, deltaX float8, deltaY float8, deltaZ float8) RETURNS SETOF int LANGUAGE sql AS $$
  INSERT INTO Graphics (idObject, idMesh, ExtMin_X, ExtMin_Y, ExtMin_Z, ExtMax_X, ExtMax_Y, ExtMax_Z, XAxis_X, XAxis_Y, XAxis_Z,
      YAxis_X, YAxis_Y, YAxis_Z, ZAxis_X, ZAxis_Y, ZAxis_Z, Position_X, Position_Y, Position_Z, Color, ColorBlock, ColorLayer)
  SELECT idObjectDest, idMesh, ExtMin_X + deltaX, ExtMin_Y + deltaY, ExtMin_Z + deltaZ, ExtMax_X + deltaX, ExtMax_Y + deltaY, ExtMax_Z + deltaZ,
      XAxis_X, XAxis_Y, XAxis_Z, YAxis_X, YAxis_Y, YAxis_Z, ZAxis_X, ZAxis_Y, ZAxis_Z,
      Position_X + deltaX, Position_Y + deltaY, Position_Z + deltaZ, Color, ColorBlock, ColorLayer
  FROM Graphics WHERE idObject = idObjectSour ORDER BY idGraphics
  RETURNING idGraphics
$$;

-- Lands: a surface of triangles (LandSurface, the numbers of its points in LandPoints) owned by
-- an object.
CREATE TABLE Land (
  idLand serial PRIMARY KEY,
  idObject int,
  UID uuid NOT NULL DEFAULT uuid_generate_v4(),
  Name varchar(255),
  Color int,
  ModifiedDate timestamp NOT NULL DEFAULT now(),
  Origin_X float8 NOT NULL DEFAULT 0, Origin_Y float8 NOT NULL DEFAULT 0, Origin_Z float8 NOT NULL DEFAULT 0,
  XAxis_X float8 NOT NULL DEFAULT 1, XAxis_Y float8 NOT NULL DEFAULT 0, XAxis_Z float8 NOT NULL DEFAULT 0,
  YAxis_X float8 NOT NULL DEFAULT 0, YAxis_Y float8 NOT NULL DEFAULT 1, YAxis_Z float8 NOT NULL DEFAULT 0,
  ZAxis_X float8 NOT NULL DEFAULT 0, ZAxis_Y float8 NOT NULL DEFAULT 0, ZAxis_Z float8 NOT NULL DEFAULT 1
);
CREATE UNIQUE INDEX ix_Land_UID ON Land (UID);
CREATE INDEX ix_Land_idObject ON Land (idObject);

CREATE TABLE LandPoints (
  idLand int NOT NULL REFERENCES Land ON DELETE CASCADE,
  idLandPoint int NOT NULL,
  X float8 NOT NULL, Y float8 NOT NULL, Z float8 NOT NULL,
  PRIMARY KEY (idLand, idLandPoint)
);

CREATE TABLE LandSurface (
  idLand int NOT NULL REFERENCES Land ON DELETE CASCADE,
  pt1 int NOT NULL, pt2 int NOT NULL, pt3 int NOT NULL
);
CREATE INDEX ix_LandSurface_idLand ON LandSurface (idLand);

-- Presence: each user's place and view in the model, and the chat (idUserDest 0: to everyone).
CREATE TABLE PersonsInfo (
  idSysUser int PRIMARY KEY,
  displayName varchar(255),
  UserColor int NOT NULL DEFAULT 0,
  Position_X float8 NOT NULL DEFAULT 0, Position_Y float8 NOT NULL DEFAULT 0, Position_Z float8 NOT NULL DEFAULT 0,
  LookAt_X float8 NOT NULL DEFAULT 0, LookAt_Y float8 NOT NULL DEFAULT 0, LookAt_Z float8 NOT NULL DEFAULT 0
);

CREATE FUNCTION spUpdatePersonInfo(idUser int, displayName varchar, posX float8, posY float8, posZ float8,
    lookAtX float8, lookAtY float8, lookAtZ float8, color int) RETURNS void LANGUAGE sql AS $$
  INSERT INTO PersonsInfo (idSysUser, displayName, UserColor, Position_X, Position_Y, Position_Z, LookAt_X, LookAt_Y, LookAt_Z)
  VALUES ($1, $2, $9, $3, $4, $5, $6, $7, $8)
  ON CONFLICT (idSysUser) DO UPDATE SET displayName = excluded.displayName, UserColor = excluded.UserColor,
    Position_X = excluded.Position_X, Position_Y = excluded.Position_Y, Position_Z = excluded.Position_Z,
    LookAt_X = excluded.LookAt_X, LookAt_Y = excluded.LookAt_Y, LookAt_Z = excluded.LookAt_Z
$$;

CREATE TABLE MultiuserChat (
  idMsg serial PRIMARY KEY,
  idSysUser int NOT NULL,
  idUserDest int NOT NULL DEFAULT 0,
  msgText text NOT NULL,
  date timestamp NOT NULL DEFAULT now()
);

CREATE FUNCTION spAddChatMessage(idUser int, msgText text, idDestUser int, OUT idMsgAdded int) LANGUAGE sql AS $$
  INSERT INTO MultiuserChat (idSysUser, msgText, idUserDest) VALUES ($1, $2, $3) RETURNING idMsg
$$;

-- Expertise notes (a tree of notes on objects and files) and the objects users tagged.
CREATE TABLE Expertise (
  idNote serial PRIMARY KEY,
  idParentNote int,
  Status varchar(255),
  Date timestamp NOT NULL DEFAULT now(),
  Message text,
  Comment text,
  idObject int,
  idFile int
);

CREATE FUNCTION spGetNextExpertiseId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('expertise', 'idnote', nCount)
$$;

CREATE TABLE UserTaggingObjects (
  idObject int NOT NULL,
  idTag int NOT NULL
);
CREATE INDEX ix_UserTaggingObjects_idTag ON UserTaggingObjects (idTag);

-- The object-tree export. UViewObjectTree holds each object under each of its ancestors and
-- under itself (level: steps down from objIdParent to objectId = objIdChild), as sppUpdateObjectTree
-- last left it; UObjectLinks and ULinks give each object with its parent. The rows are read as
-- the object list's (CLibObjectInfo): after the ids and category come the name, status, user,
-- date, category name and UID, in the columns the export's queries name.
CREATE VIEW UObjectLinks AS
SELECT O.idObject AS objIdChild, O.idParentObject AS objIdParent, O.idObjectCategory AS objectCategory,
  O.Name AS objectCategoryName, O.idSysStatus AS objectName, O.idSysUser AS exportName, O.ModifiedDate AS paramString,
  C.Name AS objectType, O.UID AS objectDescription
FROM Objects O LEFT JOIN ObjectCategories C ON C.idObjectCategory = O.idObjectCategory;

CREATE VIEW ULinks AS
SELECT objIdChild AS objectId, objIdParent AS objectIdParent, * FROM UObjectLinks;

CREATE MATERIALIZED VIEW UViewObjectTree AS
WITH RECURSIVE T(objIdParent, objectId, level) AS (
  SELECT idObject, idObject, 0 FROM Objects
  UNION ALL
  SELECT T.objIdParent, O.idObject, T.level + 1 FROM T JOIN Objects O ON O.idParentObject = T.objectId
)
SELECT T.objIdParent, L.objIdChild, T.objectId, T.level, L.objectCategory, L.objectCategoryName, L.objectName, L.exportName,
  L.paramString, L.objectType, L.objectDescription
FROM T JOIN UObjectLinks L ON L.objIdChild = T.objectId;

CREATE FUNCTION sppUpdateObjectTree() RETURNS void LANGUAGE sql AS $$
  REFRESH MATERIALIZED VIEW UViewObjectTree
$$;

-- Object trees and their parameters (ObjectTreeQuery, the CSV import). A parameter is stored by
-- its definition: in a parameter data table (ParamDefs.idParamTable) or in Parameters_STR / _INT /
-- _DBL by its type (2, 18, 22 integer; 3, 19, 23 real; others text). The system parameters are the
-- object's own fields; the comment of its name (a name formula) is kept in Parameters_STR under -1.
CREATE FUNCTION ftSysParamDef() RETURNS TABLE (idParameter int, paramName varchar) LANGUAGE sql AS $$
  VALUES (-1, 'SYS_OBJECT_NAME'::varchar), (-2, 'SYS_OBJECT_CATEGORY'), (-3, 'SYS_OBJECT_USER'), (-4, 'SYS_OBJECT_MODIFIED'),
    (-5, 'SYS_OBJECT_STATUS'), (-6, 'SYS_ELEMENT_INDEX'), (-7, 'SYS_ELEMENT_ORDER')
$$;

CREATE FUNCTION fnParamStorageType(idType int) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN idType IN (2, 18, 22) THEN 2 WHEN idType IN (3, 19, 23) THEN 3 ELSE 1 END
$$;

-- Fills the parameter table (tt_Param) with the values of the objects of the tree table
-- (tt_ObjectTree): their name (-1) and category (-2), then every stored value. The callers pass
-- false as the third argument.
CREATE FUNCTION spCollectParameters(treeTableName varchar, paramTableName varchar, flag boolean) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record;
BEGIN
  EXECUTE format('INSERT INTO %2$s (idObject, idParamDef, idType, Value_STR, Value_INT, Value_DBL, Comment, idParamTable, ParamName)
    SELECT O.idObject, -1, 1, O.Name, NULL::int, NULL::float8, S.Comment, 0, ''SYS_OBJECT_NAME'' FROM %1$s T JOIN Objects O ON O.idObject = T.idObject
      LEFT JOIN Parameters_STR S ON S.idObject = O.idObject AND S.idParamDef = -1
    UNION ALL SELECT O.idObject, -2, 2, NULL, O.idObjectCategory, NULL, NULL, 0, ''SYS_OBJECT_CATEGORY'' FROM %1$s T JOIN Objects O ON O.idObject = T.idObject
    UNION ALL SELECT P.idObject, P.idParamDef, 1, P.Value, NULL, NULL, P.Comment, 0, D.Name FROM %1$s T JOIN Parameters_STR P ON P.idObject = T.idObject
      JOIN ParamDefs D ON D.idParamDef = P.idParamDef AND D.idParamTable IS NULL
    UNION ALL SELECT P.idObject, P.idParamDef, 2, NULL, P.Value, NULL, P.Comment, 0, D.Name FROM %1$s T JOIN Parameters_INT P ON P.idObject = T.idObject
      JOIN ParamDefs D ON D.idParamDef = P.idParamDef AND D.idParamTable IS NULL
    UNION ALL SELECT P.idObject, P.idParamDef, 3, NULL, NULL, P.Value, P.Comment, 0, D.Name FROM %1$s T JOIN Parameters_DBL P ON P.idObject = T.idObject
      JOIN ParamDefs D ON D.idParamDef = P.idParamDef AND D.idParamTable IS NULL', treeTableName, paramTableName);
  FOR r IN SELECT D.idParamDef, D.Name, fnParamStorageType(D.idType) t, T.idParamTable, T.TableName FROM ParamDefs D JOIN ParamTables T ON T.idParamTable = D.idParamTable LOOP
    EXECUTE format('INSERT INTO %1$s (idObject, idParamDef, idType, Value_STR, Value_INT, Value_DBL, Comment, idParamTable, ParamName)
      SELECT H.idObject, %3$s, %4$s, %5$s, %6$s, %7$s, H.%8$I, %9$s, %10$L FROM %2$s T JOIN %11$s H ON H.idObject = T.idObject WHERE H.%12$I',
      paramTableName, treeTableName, r.idParamDef, r.t,
      CASE r.t WHEN 1 THEN format('H.%I::varchar(448)', r.Name) ELSE 'NULL' END, CASE r.t WHEN 2 THEN format('H.%I', r.Name) ELSE 'NULL' END,
      CASE r.t WHEN 3 THEN format('H.%I', r.Name) ELSE 'NULL' END, r.Name || '#COMMENT', r.idParamTable, r.Name, r.TableName, r.Name || '#DEFINED');
  END LOOP;
END $$;

-- Writes the rows of the input table (tt_ParamOutput: a value where SetValue, a comment where
-- SetComment) to where each parameter is stored, and removes the values listed in the delete
-- table (all of an object's where its idParamDef is NULL).
CREATE FUNCTION spSetObjectParameterMOMP(input_table_name varchar, input_delete_name varchar) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record;
BEGIN
  EXECUTE format('UPDATE Objects O SET Name = coalesce(I.Value_STR, O.Name) FROM %1$s I WHERE I.idObject = O.idObject AND I.idParamDef = -1 AND I.SetValue;
    UPDATE Objects O SET idObjectCategory = I.Value_INT FROM %1$s I WHERE I.idObject = O.idObject AND I.idParamDef = -2 AND I.SetValue;
    UPDATE Objects O SET nElementOrder = I.Value_INT FROM %1$s I WHERE I.idObject = O.idObject AND I.idParamDef = -7 AND I.SetValue', input_table_name);
  FOR r IN SELECT * FROM (VALUES ('Parameters_STR', 'Value_STR', 1), ('Parameters_INT', 'Value_INT', 2), ('Parameters_DBL', 'Value_DBL', 3)) V(tbl, col, t) LOOP
    EXECUTE format('DELETE FROM %1$s P USING %2$s X WHERE P.idObject = X.idObject AND (P.idParamDef = X.idParamDef OR X.idParamDef IS NULL)', r.tbl, input_delete_name);
    EXECUTE format('UPDATE %3$s P SET Value = CASE WHEN I.SetValue THEN I.%4$s ELSE P.Value END, Comment = CASE WHEN I.SetComment THEN I.Comment ELSE P.Comment END
        FROM (%1$s) I WHERE P.idObject = I.idObject AND P.idParamDef = I.idParamDef;
      INSERT INTO %3$s (idObject, idParamDef, Value, Comment) SELECT I.idObject, I.idParamDef, CASE WHEN I.SetValue THEN I.%4$s END, CASE WHEN I.SetComment THEN I.Comment END
        FROM (%1$s) I WHERE NOT EXISTS (SELECT 1 FROM %3$s P WHERE P.idObject = I.idObject AND P.idParamDef = I.idParamDef)',
      format('SELECT I.* FROM %s I LEFT JOIN ParamDefs D ON D.idParamDef = I.idParamDef WHERE D.idParamTable IS NULL
        AND (D.idParamDef IS NOT NULL OR I.idParamDef = -1 AND I.SetComment) AND fnParamStorageType(coalesce(D.idType, 1)) = %s', input_table_name, r.t), r.t, r.tbl, r.col);
  END LOOP;
  FOR r IN EXECUTE format('SELECT DISTINCT D.idParamDef, D.Name, fnParamStorageType(D.idType) t, T.idParamTable, T.TableName, X.del FROM (SELECT idObject, idParamDef, false del FROM %1$s
      UNION ALL SELECT X.idObject, D.idParamDef, true FROM %2$s X JOIN ParamDefs D ON D.idParamDef = X.idParamDef OR X.idParamDef IS NULL) X
      JOIN ParamDefs D ON D.idParamDef = X.idParamDef JOIN ParamTables T ON T.idParamTable = D.idParamTable', input_table_name, input_delete_name) LOOP
    IF r.del THEN
      EXECUTE format('UPDATE %1$s H SET %3$I = NULL, %4$I = NULL, %5$I = false FROM %2$s X WHERE X.idObject = H.idObject AND (X.idParamDef = %6$s OR X.idParamDef IS NULL)',
        r.TableName, input_delete_name, r.Name, r.Name || '#COMMENT', r.Name || '#DEFINED', r.idParamDef);
    ELSE
      EXECUTE format('INSERT INTO %1$s (idObject) SELECT DISTINCT I.idObject FROM %2$s I WHERE I.idParamDef = %3$s AND NOT EXISTS (SELECT 1 FROM %1$s H WHERE H.idObject = I.idObject);
        INSERT INTO ObjectTablesMap (idObject, idParamTable) SELECT DISTINCT I.idObject, %4$s FROM %2$s I WHERE I.idParamDef = %3$s
          AND NOT EXISTS (SELECT 1 FROM ObjectTablesMap M WHERE M.idObject = I.idObject AND M.idParamTable = %4$s);
        UPDATE %1$s H SET %5$I = CASE WHEN I.SetValue THEN I.%6$s ELSE H.%5$I END, %7$I = CASE WHEN I.SetComment THEN I.Comment ELSE H.%7$I END, %8$I = true
          FROM %2$s I WHERE I.idObject = H.idObject AND I.idParamDef = %3$s',
        r.TableName, input_table_name, r.idParamDef, r.idParamTable, r.Name, (ARRAY['Value_STR', 'Value_INT', 'Value_DBL'])[r.t], r.Name || '#COMMENT', r.Name || '#DEFINED');
    END IF;
  END LOOP;
END $$;

-- Copies every parameter value of the objects in one column of the map table to those in the
-- other (the name comment and the data tables' rows with them).
CREATE FUNCTION spCopyParametersMO2(objectMapTableName varchar, idObjectColumnNameSrc varchar, idObjectColumnNameDest varchar) RETURNS void LANGUAGE plpgsql AS $$
DECLARE tbl varchar; t record; cols text; srcCols text;
BEGIN
  FOREACH tbl IN ARRAY ARRAY['Parameters_STR', 'Parameters_INT', 'Parameters_DBL'] LOOP
    EXECUTE format('INSERT INTO %1$s (idObject, idParamDef, Value, Comment) SELECT M.%3$I, P.idParamDef, P.Value, P.Comment FROM %1$s P JOIN %2$s M ON M.%4$I = P.idObject',
      tbl, objectMapTableName, idObjectColumnNameDest, idObjectColumnNameSrc);
  END LOOP;
  FOR t IN SELECT idParamTable, TableName FROM ParamTables LOOP
    SELECT string_agg(', ' || quote_ident(column_name), ''), string_agg(', H.' || quote_ident(column_name), '') INTO cols, srcCols
    FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = lower(t.TableName) AND column_name <> 'idobject';
    EXECUTE format('INSERT INTO %1$s (idObject%3$s) SELECT M.%5$I%4$s FROM %1$s H JOIN %2$s M ON M.%6$I = H.idObject;
      INSERT INTO ObjectTablesMap (idObject, idParamTable) SELECT M.%5$I, T.idParamTable FROM ObjectTablesMap T JOIN %2$s M ON M.%6$I = T.idObject WHERE T.idParamTable = %7$s',
      t.TableName, objectMapTableName, coalesce(cols, ''), coalesce(srcCols, ''), idObjectColumnNameDest, idObjectColumnNameSrc, t.idParamTable);
  END LOOP;
END $$;

-- The parameter data tables holding a row of the object.
CREATE FUNCTION spGetObjectTables(idObject int) RETURNS TABLE (idParamTable int, TableName text) LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE t record; present boolean;
BEGIN
  FOR t IN SELECT P.idParamTable id, P.TableName tn FROM ParamTables P ORDER BY P.idParamTable LOOP
    EXECUTE format('SELECT EXISTS (SELECT 1 FROM %s WHERE idObject = $1)', t.tn) INTO present USING $1;
    IF present THEN
      idParamTable := t.id;
      TableName := t.tn;
      RETURN NEXT;
    END IF;
  END LOOP;
END $$;
GO

-- ==== (work management) ====
-- Projects of works, each a tree of works (one planned and one actual period each) with links,
-- attached objects, assigned users and custom columns; the working calendar is global. A work's
-- rows go with it, and a project's works with the project.
CREATE TABLE WrkProject (
  idProject serial PRIMARY KEY,
  UID uuid NOT NULL DEFAULT uuid_generate_v4(),
  Caption varchar(255)
);

CREATE FUNCTION spGetNextWrkProjectId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('wrkproject', 'idproject', nCount)
$$;

CREATE TABLE WrkWork (
  idWork serial PRIMARY KEY,
  idProject int NOT NULL REFERENCES WrkProject ON DELETE CASCADE,
  idParentWork int REFERENCES WrkWork ON DELETE CASCADE,
  SeqNum int NOT NULL DEFAULT 0,
  ShortName varchar(255),
  Name varchar(255),
  Guid uuid NOT NULL DEFAULT uuid_generate_v4(),
  PercentComplete float8,
  PlannedStart timestamp,
  PlannedEnd timestamp,
  ActualStart timestamp,
  ActualEnd timestamp
);
CREATE INDEX ix_WrkWork_idProject ON WrkWork (idProject);
CREATE INDEX ix_WrkWork_idParentWork ON WrkWork (idParentWork);

CREATE FUNCTION spGetNextWrkWorkId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('wrkwork', 'idwork', nCount)
$$;

-- A link: predDate / succDate true for the work's finish, false for its start.
CREATE TABLE WrkDepend (
  idPredecessor int NOT NULL REFERENCES WrkWork ON DELETE CASCADE,
  predDate boolean NOT NULL,
  idSuccessor int NOT NULL REFERENCES WrkWork ON DELETE CASCADE,
  succDate boolean NOT NULL,
  PRIMARY KEY (idPredecessor, idSuccessor)
);
CREATE INDEX ix_WrkDepend_idSuccessor ON WrkDepend (idSuccessor);

CREATE TABLE WrkObjectWork (
  idWork int NOT NULL REFERENCES WrkWork ON DELETE CASCADE,
  idObject int NOT NULL,
  PRIMARY KEY (idWork, idObject)
);

CREATE TABLE WrkWorkResource (
  idWork int NOT NULL REFERENCES WrkWork ON DELETE CASCADE,
  idResource int NOT NULL REFERENCES SysUsers ON DELETE CASCADE,
  PRIMARY KEY (idWork, idResource)
);

-- Rest days, each between StartDate and EndDate (NULL: open on that side): a day of the week
-- (0 Sunday .. 6 Saturday), or a day of a month every year.
CREATE TABLE WrkWeekend (
  StartDate timestamp,
  EndDate timestamp,
  Weekday int NOT NULL
);

CREATE TABLE WrkHoliday (
  StartDate timestamp,
  EndDate timestamp,
  Day int NOT NULL,
  Month int NOT NULL
);

-- A custom column of a project (DataType 1 text, 2 integer, 3 real, 4 date) and its values.
CREATE TABLE WrkCustomAttribute (
  idAttr int PRIMARY KEY,
  idProject int NOT NULL REFERENCES WrkProject ON DELETE CASCADE,
  SysName varchar(255),
  UID uuid NOT NULL DEFAULT uuid_generate_v4(),
  DataType int NOT NULL,
  Caption varchar(255),
  ColumnOrder int NOT NULL DEFAULT 0
);

CREATE TABLE WrkCustomValue (
  idWork int NOT NULL REFERENCES WrkWork ON DELETE CASCADE,
  idAttr int NOT NULL REFERENCES WrkCustomAttribute ON DELETE CASCADE,
  Value_STR varchar(4000),
  Value_INT int,
  Value_DBL float8,
  Value_DT timestamp,
  PRIMARY KEY (idWork, idAttr)
);

-- For the objects whose ids are in column idObjectColumnName of table objectsTableName (a
-- leading # names the session's temp table), the value of each parameter named in the session's
-- temp table tt_ParamDefs (or ParamDefs) (ParamName), as text: from the parameter's data table
-- when it has one, otherwise from Parameters_STR / _INT / _DBL by its type.
CREATE FUNCTION spGetObjectsParameters(objectsTableName varchar, idObjectColumnName varchar)
RETURNS TABLE (idObject int, Value_STR varchar) LANGUAGE plpgsql AS $$
DECLARE
  names regclass := coalesce(to_regclass('pg_temp.tt_paramdefs'), to_regclass('pg_temp.paramdefs'));
  ids text := format('SELECT DISTINCT %I AS id FROM %I', lower(idObjectColumnName), lower(ltrim(objectsTableName, '#')));
  d record;
BEGIN
  FOR d IN EXECUTE format('SELECT P.idParamDef, P.Name, P.idType, T.TableName FROM public.ParamDefs P
      LEFT JOIN public.ParamTables T ON T.idParamTable = P.idParamTable WHERE upper(P.Name) IN (SELECT upper(ParamName) FROM %s)', names) LOOP
    IF d.TableName IS NOT NULL THEN
      RETURN QUERY EXECUTE format('SELECT O.id::int, D.%I::varchar FROM (%s) O JOIN %I D ON D.idObject = O.id WHERE D.%I',
        d.Name, ids, lower(d.TableName), d.Name || '#DEFINED');
    ELSE
      RETURN QUERY EXECUTE format('SELECT O.id::int, V.Value::varchar FROM (%s) O JOIN public.%s V ON V.idObject = O.id WHERE V.idParamDef = $1', ids,
        CASE WHEN d.idType IN (2, 18, 22) THEN 'Parameters_INT' WHEN d.idType IN (3, 19, 23) THEN 'Parameters_DBL' ELSE 'Parameters_STR' END) USING d.idParamDef;
    END IF;
  END LOOP;
END $$;
GO
