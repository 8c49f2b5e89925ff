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
GO
