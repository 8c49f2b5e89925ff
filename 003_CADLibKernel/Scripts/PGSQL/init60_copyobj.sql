-- The library database on PostgreSQL: copying objects.

-- ==== (copying objects) ====
-- The values of an object's parameters, in both storages, copied onto another object.
CREATE FUNCTION spCopyParameters(idObjectSrc int, idObjectDst int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE tb record; cols text; sets text;
BEGIN
  INSERT INTO Parameters_STR AS P (idObject, idParamDef, Value, Comment) SELECT idObjectDst, S.idParamDef, S.Value, S.Comment FROM Parameters_STR S WHERE S.idObject = idObjectSrc
  ON CONFLICT (idObject, idParamDef) DO UPDATE SET Value = excluded.Value, Comment = excluded.Comment;
  INSERT INTO Parameters_INT AS P (idObject, idParamDef, Value, Comment) SELECT idObjectDst, S.idParamDef, S.Value, S.Comment FROM Parameters_INT S WHERE S.idObject = idObjectSrc
  ON CONFLICT (idObject, idParamDef) DO UPDATE SET Value = excluded.Value, Comment = excluded.Comment;
  INSERT INTO Parameters_DBL AS P (idObject, idParamDef, Value, Comment) SELECT idObjectDst, S.idParamDef, S.Value, S.Comment FROM Parameters_DBL S WHERE S.idObject = idObjectSrc
  ON CONFLICT (idObject, idParamDef) DO UPDATE SET Value = excluded.Value, Comment = excluded.Comment;
  FOR tb IN SELECT M.idParamTable, lower(T.TableName) AS name FROM ObjectTablesMap M JOIN ParamTables T ON T.idParamTable = M.idParamTable WHERE M.idObject = idObjectSrc LOOP
    SELECT string_agg(quote_ident(attname), ', '), string_agg(format('%1$I = excluded.%1$I', attname), ', ') INTO cols, sets FROM pg_attribute
    WHERE attrelid = to_regclass(quote_ident(tb.name)) AND attnum > 0 AND NOT attisdropped AND attname <> 'idobject';
    IF cols IS NOT NULL THEN
      EXECUTE format('INSERT INTO %1$I (idObject, %2$s) SELECT $2, %2$s FROM %1$I WHERE idObject = $1 ON CONFLICT (idObject) DO UPDATE SET %3$s',
        tb.name, cols, sets) USING idObjectSrc, idObjectDst;
      INSERT INTO ObjectTablesMap (idObject, idParamTable) VALUES (idObjectDst, tb.idParamTable) ON CONFLICT DO NOTHING;
    END IF;
  END LOOP;
END $$;

-- The copy shares the files of the object: their links are copied.
CREATE FUNCTION spCopyFiles(idObjectFrom int, idObjectTo int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO ObjectFiles (idObject, idFile) SELECT idObjectTo, F.idFile FROM ObjectFiles F WHERE F.idObject = idObjectFrom
  AND NOT EXISTS (SELECT 1 FROM ObjectFiles E WHERE E.idObject = idObjectTo AND E.idFile = F.idFile);
END $$;

-- A copy of an object with its parameters, files and subobjects under the parent given, owned by
-- the session's user as the kernel's CreateObjectRecord makes it; newName null keeps the name.
CREATE FUNCTION fnCopyObject(idSrc int, idParent int, newName varchar) RETURNS int LANGUAGE plpgsql AS $$
DECLARE newId int := nextval(pg_get_serial_sequence('objects', 'idobject')); idUser int := spGetCurrentUser(); children int[]; c int;
BEGIN
  children := ARRAY(SELECT idObject FROM Objects WHERE idParentObject = idSrc ORDER BY idObject);
  INSERT INTO Objects (idObject, idParentObject, idElementLocal, idObjectCategory, Name, Tag, idSysUser, idSysStatus, nElementOrder)
  SELECT newId, nullif(idParent, 0), idElementLocal, idObjectCategory, left(coalesce(newName, Name), 255), Tag,
    nullif(idUser, 0), CASE WHEN idUser > 0 THEN 3 ELSE 1 END, newId FROM Objects WHERE idObject = idSrc;
  PERFORM spCopyParameters(idObjectSrc := idSrc, idObjectDst := newId);
  PERFORM spCopyFiles(idObjectFrom := idSrc, idObjectTo := newId);
  FOREACH c IN ARRAY children LOOP
    PERFORM fnCopyObject(c, newId, NULL);
  END LOOP;
  RETURN newId;
END $$;

-- Copies each object of the session's tt_CopyObjects under its idParentObject (0 or null: a root)
-- with name_suffix added to the copy's name; asked for, returns the map from each object to its copy.
CREATE FUNCTION spCopyObjectsToSubobjects(name_suffix varchar DEFAULT '', return_copy_map boolean DEFAULT false)
RETURNS TABLE (id_src int, id_copy int) LANGUAGE plpgsql AS $$
DECLARE m record;
BEGIN
  FOR m IN SELECT C.idObject, C.idParentObject, O.Name FROM tt_CopyObjects C JOIN Objects O ON O.idObject = C.idObject LOOP
    id_src := m.idObject;
    id_copy := fnCopyObject(m.idObject, m.idParentObject, m.Name || coalesce(name_suffix, ''));
    IF return_copy_map THEN
      RETURN NEXT;
    END IF;
  END LOOP;
END $$;

-- The same, the copies also put in the directory id_dir (0: none).
CREATE FUNCTION spCopyObjectsToSameFolder(id_dir int, name_suffix varchar DEFAULT '')
RETURNS TABLE (id_src int, id_copy int) LANGUAGE plpgsql AS $$
DECLARE m record;
BEGIN
  FOR m IN SELECT * FROM spCopyObjectsToSubobjects(name_suffix, true) LOOP
    IF id_dir <> 0 THEN
      PERFORM spDirectoryAttach(directory := id_dir, object := m.id_copy);
    END IF;
    id_src := m.id_src;
    id_copy := m.id_copy;
    RETURN NEXT;
  END LOOP;
END $$;
GO
