-- The library database on PostgreSQL: folders, directories, classifiers and filters.

-- ==== (folders, directories, classifiers, filters) ====

-- A directory is a hand-made set of objects (of files) with a root folder (Folders.idDirectory).
CREATE TABLE Directories (
  idDirectory serial PRIMARY KEY,
  SysName varchar(255) NOT NULL,
  Notes varchar
);
CREATE FUNCTION spGetNextDirectoriesId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('directories', 'iddirectory', nCount)
$$;

CREATE TABLE FileDirectories (
  idFileDirectory serial PRIMARY KEY,
  SysName varchar(255) NOT NULL,
  Notes varchar
);
CREATE FUNCTION spGetNextFileDirectoriesId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('filedirectories', 'idfiledirectory', nCount)
$$;

CREATE TABLE DirectoryObjects (
  idDirectory int NOT NULL,
  idObject int NOT NULL,
  PRIMARY KEY (idDirectory, idObject)
);

CREATE TABLE DirectoryFiles (
  idFileDirectory int NOT NULL,
  idFile int NOT NULL,
  PRIMARY KEY (idFileDirectory, idFile)
);

-- A folder (catalog) keeps its conditions (FilterSource) and the filter built from them and from
-- its parents' (Filter: the text after "FROM Objects O"). The exchange writes Folders in its own
-- order, so folders reference each other without foreign keys.
CREATE TABLE Folders (
  idFolder serial PRIMARY KEY,
  idParentFolder int,
  Name varchar(255) NOT NULL,
  Filter text,
  idDirectory int,
  FolderFlags int NOT NULL DEFAULT 0,
  ResultSetType int NOT NULL DEFAULT 0
);
CREATE INDEX ix_Folders_idParentFolder ON Folders (idParentFolder);
CREATE FUNCTION spGetNextFoldersId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('folders', 'idfolder', nCount)
$$;

CREATE TABLE FileFolders (
  idFileFolder serial PRIMARY KEY,
  idParentFolder int,
  Name varchar(255) NOT NULL,
  Filter text,
  idFileDirectory int,
  FolderFlags int NOT NULL DEFAULT 0
);
CREATE INDEX ix_FileFolders_idParentFolder ON FileFolders (idParentFolder);
CREATE FUNCTION spGetNextFileFoldersId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('filefolders', 'idfilefolder', nCount)
$$;

CREATE TABLE FilterSource (
  idFilterSource serial PRIMARY KEY,
  idFolder int NOT NULL,
  idParameter int NOT NULL,
  Condition varchar(64),
  Value text,
  IsLinkedObjectParam boolean NOT NULL DEFAULT false,
  idObjectRelationType int,
  ObjectLinkDirection boolean
);
CREATE INDEX ix_FilterSource_idFolder ON FilterSource (idFolder);
CREATE FUNCTION spGetNextFilterSourceId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('filtersource', 'idfiltersource', nCount)
$$;

CREATE TABLE FileFilterSource (
  idFileFilterSource serial PRIMARY KEY,
  idFileFolder int NOT NULL,
  idParameter int NOT NULL,
  Condition varchar(64),
  Value text
);
CREATE INDEX ix_FileFilterSource_idFileFolder ON FileFilterSource (idFileFolder);
CREATE FUNCTION spGetNextFileFilterSourceId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('filefiltersource', 'idfilefiltersource', nCount)
$$;

-- The parameter data tables a folder's filter joins, under their aliases there.
CREATE TABLE FolderTables (
  idFolder int NOT NULL,
  idParamTable int NOT NULL,
  Alias varchar(64) NOT NULL,
  PRIMARY KEY (idFolder, idParamTable)
);

-- The groups that see a top folder.
CREATE TABLE SysFolderWorkgroups (
  idFolder int NOT NULL,
  idSysGroup int NOT NULL REFERENCES SysGroups ON DELETE CASCADE,
  PRIMARY KEY (idFolder, idSysGroup)
);

CREATE TABLE SysFileFolderWorkgroups (
  idFileFolder int NOT NULL,
  idSysGroup int NOT NULL REFERENCES SysGroups ON DELETE CASCADE,
  PRIMARY KEY (idFileFolder, idSysGroup)
);

-- A classifier sorts the objects of its parent folder's filter (FilterFrom, FilterWhere) into
-- levels by the values of its parameters (ParamOrder; system parameters, ids < 0, apart).
CREATE TABLE Classifiers (
  idClassifier serial PRIMARY KEY,
  idParentFolder int,
  Name varchar(255) NOT NULL,
  FilterFrom text NOT NULL DEFAULT '',
  FilterWhere text NOT NULL DEFAULT ''
);
CREATE FUNCTION spGetNextClassifiersId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('classifiers', 'idclassifier', nCount)
$$;

CREATE TABLE FileClassifiers (
  idFileClassifier serial PRIMARY KEY,
  idParentFolder int,
  Name varchar(255) NOT NULL,
  FilterFrom text NOT NULL DEFAULT '',
  FilterWhere text NOT NULL DEFAULT ''
);
CREATE FUNCTION spGetNextFileClassifiersId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('fileclassifiers', 'idfileclassifier', nCount)
$$;

CREATE TABLE ClassifierParams (
  idClassifier int NOT NULL,
  idParamDef int NOT NULL,
  ParamOrder int NOT NULL,
  IsLinkedObjectParam boolean NOT NULL DEFAULT false,
  idObjectRelationType int,
  ObjectLinkDirection boolean
);
CREATE INDEX ix_ClassifierParams_idClassifier ON ClassifierParams (idClassifier);

CREATE TABLE ClassifierSysParams (LIKE ClassifierParams INCLUDING DEFAULTS);
CREATE INDEX ix_ClassifierSysParams_idClassifier ON ClassifierSysParams (idClassifier);

CREATE TABLE FileClassifierParams (
  idFileClassifier int NOT NULL,
  idParamDef int NOT NULL,
  ParamOrder int NOT NULL
);
CREATE INDEX ix_FileClassifierParams_idFileClassifier ON FileClassifierParams (idFileClassifier);

CREATE TABLE FileClassifierSysParams (LIKE FileClassifierParams INCLUDING DEFAULTS);
CREATE INDEX ix_FileClassifierSysParams_idFileClassifier ON FileClassifierSysParams (idFileClassifier);

-- A hierarchical-list classifier: folders by the objects under idObjectHList, each matching the
-- objects whose parameter idParamDef starts with the object's mask parameter (idParamDefMask).
CREATE TABLE HierListClassifiers (
  idClassifier serial PRIMARY KEY,
  idParentFolder int,
  idObjectHList int NOT NULL,
  idParamDefMask int NOT NULL,
  idParamDef int NOT NULL
);
CREATE FUNCTION spGetNextHierListClassifiersId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('hierlistclassifiers', 'idclassifier', nCount)
$$;
GO

-- Folders: a rebuild passes an empty name, which keeps the folder's name.
CREATE FUNCTION spUpdateFolder(idFolder int, name varchar, filter text, rsType int) RETURNS void LANGUAGE sql AS $$
  UPDATE Folders SET Name = coalesce(nullif(spUpdateFolder.name, ''), Folders.Name), Filter = spUpdateFolder.filter, ResultSetType = rsType
  WHERE Folders.idFolder = spUpdateFolder.idFolder
$$;

CREATE FUNCTION spUpdateFileFolder(idFolder int, name varchar, filter text) RETURNS void LANGUAGE sql AS $$
  UPDATE FileFolders SET Name = coalesce(nullif(spUpdateFileFolder.name, ''), FileFolders.Name), Filter = spUpdateFileFolder.filter
  WHERE idFileFolder = spUpdateFileFolder.idFolder
$$;

-- Only parameter data tables are kept (vertical tables and system columns have no ParamTables row).
CREATE FUNCTION spAddFolderTable(idFolder int, tableName varchar, Alias varchar) RETURNS void LANGUAGE sql AS $$
  INSERT INTO FolderTables (idFolder, idParamTable, Alias)
  SELECT spAddFolderTable.idFolder, T.idParamTable, spAddFolderTable.Alias FROM ParamTables T WHERE lower(T.TableName) = lower(spAddFolderTable.tableName)
  ON CONFLICT ON CONSTRAINT foldertables_pkey DO UPDATE SET Alias = excluded.Alias
$$;

-- A folder with subfolders or classifiers is not deleted (foreign_key_violation, as a reference
-- from them would raise).
CREATE FUNCTION spDeleteFolder(p_idFolder int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF EXISTS (SELECT 1 FROM Folders WHERE idParentFolder = p_idFolder)
     OR EXISTS (SELECT 1 FROM Classifiers WHERE idParentFolder = p_idFolder)
     OR EXISTS (SELECT 1 FROM HierListClassifiers WHERE idParentFolder = p_idFolder) THEN
    RAISE foreign_key_violation USING MESSAGE = format('folder %s has subfolders or classifiers', p_idFolder);
  END IF;
  DELETE FROM FilterSource WHERE idFolder = p_idFolder;
  DELETE FROM FolderTables WHERE idFolder = p_idFolder;
  DELETE FROM SysFolderWorkgroups WHERE idFolder = p_idFolder;
  DELETE FROM Folders WHERE idFolder = p_idFolder;
END $$;

CREATE FUNCTION spDeleteFileFolder(p_idFolder int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF EXISTS (SELECT 1 FROM FileFolders WHERE idParentFolder = p_idFolder)
     OR EXISTS (SELECT 1 FROM FileClassifiers WHERE idParentFolder = p_idFolder) THEN
    RAISE foreign_key_violation USING MESSAGE = format('file folder %s has subfolders or classifiers', p_idFolder);
  END IF;
  DELETE FROM FileFilterSource WHERE idFileFolder = p_idFolder;
  DELETE FROM SysFileFolderWorkgroups WHERE idFileFolder = p_idFolder;
  DELETE FROM FileFolders WHERE idFileFolder = p_idFolder;
END $$;
GO

-- Directories: the links, the directory row and its root folder (named by the caption).
CREATE FUNCTION spDirectoryAttach(directory int, object int) RETURNS void LANGUAGE sql AS $$
  INSERT INTO DirectoryObjects (idDirectory, idObject) VALUES (directory, object) ON CONFLICT DO NOTHING
$$;

CREATE FUNCTION spDirectoryDetach(directory int, object int) RETURNS void LANGUAGE sql AS $$
  DELETE FROM DirectoryObjects WHERE idDirectory = directory AND idObject = object
$$;

CREATE FUNCTION spFileDirectoryAttach(directory int, object int) RETURNS void LANGUAGE sql AS $$
  INSERT INTO DirectoryFiles (idFileDirectory, idFile) VALUES (directory, object) ON CONFLICT DO NOTHING
$$;

CREATE FUNCTION spFileDirectoryDetach(directory int, object int) RETURNS void LANGUAGE sql AS $$
  DELETE FROM DirectoryFiles WHERE idFileDirectory = directory AND idFile = object
$$;

CREATE FUNCTION spDirectoryUpdate(dir int, sysname varchar, caption varchar, notes varchar) RETURNS void LANGUAGE sql AS $$
  UPDATE Directories SET SysName = spDirectoryUpdate.sysname, Notes = spDirectoryUpdate.notes WHERE idDirectory = dir;
  UPDATE Folders SET Name = caption WHERE idDirectory = dir;
$$;

CREATE FUNCTION spFileDirectoryUpdate(dir int, sysname varchar, caption varchar, notes varchar) RETURNS void LANGUAGE sql AS $$
  UPDATE FileDirectories SET SysName = spFileDirectoryUpdate.sysname, Notes = spFileDirectoryUpdate.notes WHERE idFileDirectory = dir;
  UPDATE FileFolders SET Name = caption WHERE idFileDirectory = dir;
$$;

-- Adds the source directory's objects (files) to the destination; nSelected: how many were added.
CREATE FUNCTION spDirectoryCopyContent(nSource int, nDest int, OUT nSelected int) LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO DirectoryObjects (idDirectory, idObject)
  SELECT nDest, idObject FROM DirectoryObjects WHERE idDirectory = nSource ON CONFLICT DO NOTHING;
  GET DIAGNOSTICS nSelected = ROW_COUNT;
END $$;

CREATE FUNCTION spFileDirectoryCopyContent(nSource int, nDest int, OUT nSelected int) LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO DirectoryFiles (idFileDirectory, idFile)
  SELECT nDest, idFile FROM DirectoryFiles WHERE idFileDirectory = nSource ON CONFLICT DO NOTHING;
  GET DIAGNOSTICS nSelected = ROW_COUNT;
END $$;

CREATE FUNCTION spDeleteDirectory(p_idDirectory int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  PERFORM spDeleteFolder(idFolder) FROM Folders WHERE idDirectory = p_idDirectory;
  DELETE FROM DirectoryObjects WHERE idDirectory = p_idDirectory;
  DELETE FROM Directories WHERE idDirectory = p_idDirectory;
END $$;

CREATE FUNCTION spDeleteFileDirectory(p_idDirectory int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  PERFORM spDeleteFileFolder(idFileFolder) FROM FileFolders WHERE idFileDirectory = p_idDirectory;
  DELETE FROM DirectoryFiles WHERE idFileDirectory = p_idDirectory;
  DELETE FROM FileDirectories WHERE idFileDirectory = p_idDirectory;
END $$;
GO

-- Classifier indexes: the values a classifier's levels read (a data table's column, or the
-- vertical table's (idParamDef, Value)) get a database index.
CREATE FUNCTION spIndexParamValues(idParamDef int, bFile boolean) RETURNS void LANGUAGE plpgsql AS $$
DECLARE tbl varchar; col varchar;
BEGIN
  IF bFile THEN
    tbl := 'fileparameters_str';
  ELSE
    SELECT lower(coalesce(T.TableName, CASE WHEN D.idType IN (2, 18, 22) THEN 'Parameters_INT' WHEN D.idType IN (3, 19, 23) THEN 'Parameters_DBL' ELSE 'Parameters_STR' END)),
           CASE WHEN T.idParamTable IS NOT NULL THEN D.Name END
      INTO tbl, col
      FROM ParamDefs D LEFT JOIN ParamTables T ON T.idParamTable = D.idParamTable WHERE D.idParamDef = spIndexParamValues.idParamDef;
  END IF;
  IF to_regclass(tbl) IS NULL THEN
    RETURN;
  ELSIF col IS NULL THEN
    EXECUTE format('CREATE INDEX IF NOT EXISTS %I ON %I (idParamDef, Value)', 'ix_' || tbl || '_value', tbl);
  ELSIF EXISTS (SELECT 1 FROM pg_attribute WHERE attrelid = to_regclass(tbl) AND attname = col) THEN
    EXECUTE format('CREATE INDEX IF NOT EXISTS %I ON %I (%I)', left('ix_' || tbl || '_' || md5(col), 63), tbl, col);
  END IF;
END $$;

CREATE FUNCTION spIndexClassifier(idClassifier int) RETURNS void LANGUAGE sql AS $$
  SELECT spIndexParamValues(P.idParamDef, false) FROM ClassifierParams P WHERE P.idClassifier = spIndexClassifier.idClassifier;
$$;

CREATE FUNCTION spIndexFileClassifier(idClassifier int) RETURNS void LANGUAGE sql AS $$
  SELECT spIndexParamValues(P.idParamDef, true) FROM FileClassifierParams P WHERE P.idFileClassifier = idClassifier;
$$;

-- The classifiers of a folder (0: the top classifiers).
CREATE FUNCTION spIndexFolderClassifiers(idFolder int) RETURNS void LANGUAGE sql AS $$
  SELECT spIndexClassifier(C.idClassifier) FROM Classifiers C WHERE coalesce(C.idParentFolder, 0) = idFolder;
$$;

CREATE FUNCTION spIndexFileFolderClassifiers(idFolder int) RETURNS void LANGUAGE sql AS $$
  SELECT spIndexFileClassifier(C.idFileClassifier) FROM FileClassifiers C WHERE coalesce(C.idParentFolder, 0) = idFolder;
$$;

-- The first child of an object (by nElementOrder) whose parameter idParamDef (-1: the name) has
-- the value name ('' : any value), for the collision filters' child(...) paths.
CREATE FUNCTION getFirstChildObject(idObject int, name varchar, idParamDef int) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT C.idObject FROM Objects C
  WHERE C.idParentObject = $1 AND (CASE WHEN $3 = -1 THEN $2 = '' OR C.Name = $2 ELSE EXISTS (
    SELECT 1 FROM (SELECT P.idObject, P.idParamDef, P.Value FROM Parameters_STR P
                   UNION ALL SELECT P.idObject, P.idParamDef, P.Value::text FROM Parameters_INT P
                   UNION ALL SELECT P.idObject, P.idParamDef, P.Value::text FROM Parameters_DBL P) V
    WHERE V.idObject = C.idObject AND V.idParamDef = $3 AND ($2 = '' OR V.Value = $2)) END)
  ORDER BY C.nElementOrder, C.idObject LIMIT 1
$$;
GO
