-- The library database on PostgreSQL: the core script, run first when the program makes a new library.
-- Names are unquoted (folded to lower case); a routine's parameter names are those its callers give.
-- Each batch ends at a GO line.

CREATE EXTENSION IF NOT EXISTS "uuid-ossp";
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'cadlib_user_role') THEN
    CREATE ROLE cadlib_user_role;
  END IF;
END $$;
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

-- ==== (issue 21: objects and parameter values) ====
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

-- Removes the parameters of an object, then the object.
CREATE FUNCTION spCleanupParameters(idObject int) RETURNS void LANGUAGE sql AS $$
  SELECT spDeleteAllParameters(idObject);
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

-- ==== (issue 23: categories, icons, applications, publications, relation types and links) ====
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

-- ==== (issue 27: 3D data, lands, presence, chat, expertise, object-tree export) ====
GO

-- ==== (issue 22: work management) ====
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
