-- The library database on PostgreSQL: files, their types, categories and parameters.

-- ==== (files) ====

-- File types by extension (upper case, unique ignoring case).
CREATE TABLE FileTypes (
  idFileType serial PRIMARY KEY,
  Extension varchar(255) NOT NULL,
  Caption varchar(255)
);
CREATE UNIQUE INDEX ix_FileTypes_Extension ON FileTypes (upper(Extension));

CREATE FUNCTION spGetNextFileTypesId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('filetypes', 'idfiletype', nCount)
$$;

-- A unique category holds at most one file per object.
CREATE TABLE FileCategories (
  idFileCategory serial PRIMARY KEY,
  SysName varchar(255) NOT NULL,
  Caption varchar(255),
  IsUnique boolean NOT NULL DEFAULT false,
  IsAutonomous boolean NOT NULL DEFAULT false,
  idIcon int
);
CREATE UNIQUE INDEX ix_FileCategories_SysName ON FileCategories (upper(SysName));

-- ModifiedDate is UTC, as the program writes it.
CREATE TABLE Files (
  idFile serial PRIMARY KEY,
  idFileType int,
  idFileCategory int,
  FileName varchar(255) NOT NULL,
  ModifiedDate timestamp DEFAULT timezone('utc', now()),
  UID uuid NOT NULL DEFAULT uuid_generate_v4(),
  isExternal boolean NOT NULL DEFAULT false,
  URL varchar,
  Data bytea
);
CREATE UNIQUE INDEX ix_Files_UID ON Files (UID);

CREATE FUNCTION spGetNextFilesId(nCount int DEFAULT 1) RETURNS bigint LANGUAGE sql AS $$
  SELECT spReserveIds('files', 'idfile', nCount)
$$;

CREATE TABLE ObjectFiles (
  idObject int NOT NULL,
  idFile int NOT NULL,
  PRIMARY KEY (idObject, idFile)
);
CREATE INDEX ix_ObjectFiles_idFile ON ObjectFiles (idFile);

CREATE TABLE FileParameters_STR (
  idFile int NOT NULL,
  idParamDef int NOT NULL,
  Value varchar(448),
  Comment text,
  PRIMARY KEY (idFile, idParamDef)
);

-- Parameters a new file of the category gets.
CREATE TABLE FileParametersDefault (
  idFileCategory int NOT NULL,
  idParamDef int NOT NULL,
  Value varchar(448),
  Comment text,
  PRIMARY KEY (idFileCategory, idParamDef)
);

-- Locks of shared items (coordinate grids) taken by users; CleanCoordGridBlock clears them all.
CREATE TABLE CustomLocks (
  Name varchar(255) PRIMARY KEY,
  idSysUser int
);
GO

-- A file of the category (by its sys name) and of the type of the extension (made when new);
-- returns its id, 0 when there is no such category.
CREATE FUNCTION spFileCreate(name varchar, category varchar, extension varchar, uid uuid DEFAULT NULL, url varchar DEFAULT NULL,
    OUT idFile int) LANGUAGE plpgsql AS $$
DECLARE cat int; typ int;
BEGIN
  SELECT C.idFileCategory INTO cat FROM FileCategories C WHERE upper(C.SysName) = upper(category);
  IF cat IS NULL THEN
    idFile := 0;
    RETURN;
  END IF;
  SELECT T.idFileType INTO typ FROM FileTypes T WHERE upper(T.Extension) = upper(spFileCreate.extension);
  IF typ IS NULL THEN
    INSERT INTO FileTypes (Extension, Caption) VALUES (upper(extension), upper(extension)) RETURNING idFileType INTO typ;
  END IF;
  INSERT INTO Files (idFileType, idFileCategory, FileName, UID, isExternal, URL)
  VALUES (typ, cat, name, coalesce(uid, uuid_generate_v4()), url IS NOT NULL, url) RETURNING Files.idFile INTO idFile;
END $$;

CREATE FUNCTION spFileAttach(idObject int, idFile int) RETURNS void LANGUAGE sql AS $$
  INSERT INTO ObjectFiles (idObject, idFile) VALUES (idObject, idFile) ON CONFLICT DO NOTHING
$$;

CREATE FUNCTION spFileDetach(idObject int, idFile int) RETURNS void LANGUAGE sql AS $$
  DELETE FROM ObjectFiles OFS WHERE OFS.idObject = spFileDetach.idObject AND OFS.idFile = spFileDetach.idFile
$$;

-- Detaches the file from the objects of the session's tt_Objects.
CREATE FUNCTION spFileDetachMO(idFile int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  DELETE FROM ObjectFiles OFS WHERE OFS.idFile = spFileDetachMO.idFile AND OFS.idObject IN (SELECT T.idObject FROM tt_Objects T);
END $$;

CREATE FUNCTION spFileDetachAll(idObject int) RETURNS void LANGUAGE sql AS $$
  DELETE FROM ObjectFiles OFS WHERE OFS.idObject = spFileDetachAll.idObject
$$;

-- Detaches the object's files of that name (ignoring case).
CREATE FUNCTION spRemoveObjectFileByName(idObject int, FileName varchar) RETURNS void LANGUAGE sql AS $$
  DELETE FROM ObjectFiles OFS USING Files F
  WHERE F.idFile = OFS.idFile AND OFS.idObject = spRemoveObjectFileByName.idObject AND upper(F.FileName) = upper(spRemoveObjectFileByName.FileName)
$$;

-- Deletes files with their links and parameters.
CREATE FUNCTION spFilesDelete(ids int[]) RETURNS void LANGUAGE sql AS $$
  DELETE FROM ObjectFiles WHERE idFile = ANY (ids);
  DELETE FROM FileParameters_STR WHERE idFile = ANY (ids);
  DELETE FROM Files WHERE idFile = ANY (ids);
$$;

CREATE FUNCTION spFileDelete(idFile int) RETURNS void LANGUAGE sql AS $$
  SELECT spFilesDelete(ARRAY[idFile])
$$;

-- Deletes the files of the session's tt_DeletedFiles.
CREATE FUNCTION spDeleteFiles() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  PERFORM spFilesDelete(ARRAY(SELECT T.idFile FROM tt_DeletedFiles T));
END $$;

-- Deletes the files attached to no object.
CREATE FUNCTION spFilesClean() RETURNS void LANGUAGE sql AS $$
  SELECT spFilesDelete(ARRAY(SELECT F.idFile FROM Files F WHERE NOT EXISTS (SELECT 1 FROM ObjectFiles OFS WHERE OFS.idFile = F.idFile)))
$$;

-- Detaches the object's files of the category; with cleanup, those of them left without objects
-- are deleted.
CREATE FUNCTION spFilesDeleteByCategoryId(idObject int, idCategory int, cleanup boolean) RETURNS void LANGUAGE plpgsql AS $$
DECLARE files int[];
BEGIN
  WITH D AS (DELETE FROM ObjectFiles OFS USING Files F
      WHERE F.idFile = OFS.idFile AND OFS.idObject = spFilesDeleteByCategoryId.idObject AND F.idFileCategory = idCategory
      RETURNING OFS.idFile)
    SELECT array_agg(D.idFile) INTO files FROM D;
  IF cleanup THEN
    PERFORM spFilesDelete(ARRAY(SELECT F FROM unnest(files) F WHERE NOT EXISTS (SELECT 1 FROM ObjectFiles OFS WHERE OFS.idFile = F)));
  END IF;
END $$;

CREATE FUNCTION spFilesDeleteByCategory(idObject int, category varchar) RETURNS void LANGUAGE sql AS $$
  SELECT spFilesDeleteByCategoryId(idObject, C.idFileCategory, true) FROM FileCategories C WHERE upper(C.SysName) = upper(category)
$$;
GO

-- ---- File parameters (string values; the parameter by its definition's name, ignoring case) ----

-- Adds the parameter to the file (idObject is the file), keeping a value it has.
CREATE FUNCTION spAddFileParameter(idObject int, idParamDef int, value varchar, comment varchar) RETURNS void LANGUAGE sql AS $$
  INSERT INTO FileParameters_STR (idFile, idParamDef, Value, Comment) VALUES (idObject, idParamDef, value, comment) ON CONFLICT DO NOTHING
$$;

-- Sets the parameter's value of the file (idObject is the file).
CREATE FUNCTION spSetFileParameterValueByName(idObject int, paramName varchar, value varchar) RETURNS void LANGUAGE sql AS $$
  INSERT INTO FileParameters_STR (idFile, idParamDef, Value) VALUES (idObject, fnParamDefByName(paramName), value)
  ON CONFLICT (idFile, idParamDef) DO UPDATE SET Value = excluded.Value
$$;

-- The callers' values are objects: numbers come as numbers.
CREATE FUNCTION spSetFileParameterValueByName(idObject int, paramName varchar, value float8) RETURNS void LANGUAGE sql AS $$
  SELECT spSetFileParameterValueByName(idObject, paramName, CAST(value AS varchar))
$$;

-- Sets the parameter's comment of the file (idParamDef is the parameter's name).
CREATE FUNCTION spSetFileParameterComment(idFile int, idParamDef varchar, comment varchar) RETURNS void LANGUAGE sql AS $$
  INSERT INTO FileParameters_STR (idFile, idParamDef, Comment) VALUES (idFile, fnParamDefByName(idParamDef), comment)
  ON CONFLICT (idFile, idParamDef) DO UPDATE SET Comment = excluded.Comment
$$;

CREATE FUNCTION spDelFileParameterByName(idFile int, paramName varchar) RETURNS void LANGUAGE sql AS $$
  DELETE FROM FileParameters_STR P WHERE P.idFile = spDelFileParameterByName.idFile AND P.idParamDef = fnParamDefByName(paramName)
$$;

CREATE FUNCTION spDeleteAllFileParameters(idFile int) RETURNS void LANGUAGE sql AS $$
  DELETE FROM FileParameters_STR P WHERE P.idFile = spDeleteAllFileParameters.idFile
$$;

-- Removes the file's parameters, then the file.
CREATE FUNCTION spCleanupFileParameters(idFile int) RETURNS void LANGUAGE sql AS $$
  SELECT spFilesDelete(ARRAY[idFile])
$$;

-- An object of the file that would hold two files of the new category if it is unique: none
-- when the file may take the category.
CREATE FUNCTION spCheckFileCatConstrain(idFile int, idFileNewCategory int) RETURNS TABLE (idObject int) LANGUAGE sql AS $$
  SELECT OFS.idObject FROM ObjectFiles OFS
  JOIN ObjectFiles OTHER ON OTHER.idObject = OFS.idObject AND OTHER.idFile <> OFS.idFile
  JOIN Files F ON F.idFile = OTHER.idFile
  JOIN FileCategories C ON C.idFileCategory = F.idFileCategory
  WHERE OFS.idFile = spCheckFileCatConstrain.idFile AND C.idFileCategory = idFileNewCategory AND C.IsUnique
  LIMIT 1
$$;
GO

-- ---- File categories ----

CREATE FUNCTION spAddFileCategory(SysName varchar, Caption varchar, IsUnique boolean, IsAutonomous boolean, idIcon int,
    OUT idFileCategory int) LANGUAGE sql AS $$
  INSERT INTO FileCategories (SysName, Caption, IsUnique, IsAutonomous, idIcon) VALUES (SysName, Caption, IsUnique, IsAutonomous, nullif(idIcon, 0))
  RETURNING FileCategories.idFileCategory
$$;

CREATE FUNCTION spUpdateFileCategory(idFileCategory int, SysName varchar, Caption varchar, IsUnique boolean, IsAutonomous boolean, idIcon int)
    RETURNS void LANGUAGE sql AS $$
  UPDATE FileCategories C SET SysName = spUpdateFileCategory.SysName, Caption = spUpdateFileCategory.Caption, IsUnique = spUpdateFileCategory.IsUnique,
    IsAutonomous = spUpdateFileCategory.IsAutonomous, idIcon = nullif(spUpdateFileCategory.idIcon, 0)
  WHERE C.idFileCategory = spUpdateFileCategory.idFileCategory
$$;

-- With an icon image (PNG, base64): the image becomes the category's own icon, an Icons row
-- named FILECAT_<sys name>.
CREATE FUNCTION spUpdateFileCategory(idFileCategory int, SysName varchar, Caption varchar, IsUnique boolean, IsAutonomous boolean, idIcon varchar)
    RETURNS void LANGUAGE plpgsql AS $$
DECLARE icon int; image bytea := decode(nullif(idIcon, ''), 'base64');
BEGIN
  IF image IS NOT NULL THEN
    UPDATE Icons I SET ImageSmall = image, ImageLarge = image WHERE upper(I.Name) = upper('FILECAT_' || SysName) RETURNING I.idIcon INTO icon;
    IF icon IS NULL THEN
      INSERT INTO Icons (Name, ImageSmall, ImageLarge) VALUES ('FILECAT_' || SysName, image, image) RETURNING Icons.idIcon INTO icon;
    END IF;
  END IF;
  PERFORM spUpdateFileCategory(idFileCategory, SysName, Caption, IsUnique, IsAutonomous, coalesce(icon, 0));
END $$;

-- A category still used by files is kept.
CREATE FUNCTION spDeleteFileCategory(idFileCategory int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF EXISTS (SELECT 1 FROM Files F WHERE F.idFileCategory = spDeleteFileCategory.idFileCategory) THEN
    RAISE EXCEPTION 'Невозможно удалить категорию файлов, так как в базе есть файлы этой категории.';
  END IF;
  DELETE FROM FileParametersDefault D WHERE D.idFileCategory = spDeleteFileCategory.idFileCategory;
  DELETE FROM FileCategories C WHERE C.idFileCategory = spDeleteFileCategory.idFileCategory;
END $$;
GO
