-- The library database on PostgreSQL: the undo log.

-- ==== (undo) ====

-- The undo log: parameter values the logging triggers saw deleted, by object and parameter name,
-- in groups (one a transaction) of the user who made them.
CREATE TABLE UndoParameters (
  ParamDefName varchar(255),
  ObjectUID uuid,
  Value_INT int,
  Value_DBL float8,
  Value_STR varchar(448),
  Comment text,
  nGroup int,
  idUser int DEFAULT spGetCurrentUser()
);

CREATE SEQUENCE UndoGroups;

-- The transaction's undo group, taken from the sequence at its first change.
CREATE OR REPLACE FUNCTION spGetUndoGroup() RETURNS int LANGUAGE plpgsql AS $$
DECLARE g text := nullif(current_setting('cadlib.undo_group', true), '');
BEGIN
  IF g IS NULL THEN
    g := nextval('UndoGroups')::text;
    PERFORM set_config('cadlib.undo_group', g, true);
  END IF;
  RETURN g::int;
END $$;

-- The undo log is on unless the session switched it off (cadlib.disable_undo_log = 1).
CREATE OR REPLACE FUNCTION fnUndoLogDisabled() RETURNS boolean LANGUAGE sql STABLE AS $$
  SELECT coalesce(current_setting('cadlib.disable_undo_log', true), '') = '1'
$$;

CREATE OR REPLACE FUNCTION spTestTempTableExists(name varchar) RETURNS boolean LANGUAGE sql STABLE AS $$
  SELECT EXISTS (SELECT 1 FROM pg_class WHERE relnamespace = pg_my_temp_schema() AND relname = lower(name))
$$;

-- Puts back the values of the user's last undo group (in the table ParamDefs stores them in, on
-- the objects that still exist) and drops the group; blocked when the user has none.
CREATE FUNCTION spUndo(OUT blocked boolean) LANGUAGE plpgsql AS $$
DECLARE
  g int;
  r record;
BEGIN
  SELECT max(U.nGroup) INTO g FROM UndoParameters U WHERE U.idUser = spGetCurrentUser();
  blocked := g IS NULL;
  PERFORM set_config('cadlib.disable_undo_log', '1', true);
  FOR r IN SELECT O.idObject, D.idParamDef, D.Name, T.TableName, U.Comment,
      CASE WHEN D.idType IN (2, 18, 22) THEN 'Parameters_INT' WHEN D.idType IN (3, 19, 23) THEN 'Parameters_DBL' ELSE 'Parameters_STR' END AS VTable,
      coalesce(U.Value_STR, U.Value_INT::text, U.Value_DBL::text) AS Value
    FROM UndoParameters U
    INNER JOIN Objects O ON O.UID = U.ObjectUID
    INNER JOIN ParamDefs D ON upper(D.Name) = upper(U.ParamDefName)
    LEFT JOIN ParamTables T ON T.idParamTable = D.idParamTable
    WHERE U.nGroup = g
  LOOP
    IF r.TableName IS NULL THEN
      EXECUTE format('DELETE FROM %s WHERE idObject = $1 AND idParamDef = $2', r.VTable) USING r.idObject, r.idParamDef;
      EXECUTE format('INSERT INTO %1$s (idObject, idParamDef, Value, Comment) SELECT $1, $2, CAST($3 AS %2$s), $4',
          r.VTable, CASE r.VTable WHEN 'Parameters_INT' THEN 'int' WHEN 'Parameters_DBL' THEN 'float8' ELSE 'varchar' END)
        USING r.idObject, r.idParamDef, r.Value, r.Comment;
    ELSE
      EXECUTE format('INSERT INTO %1$s (idObject) SELECT $1 WHERE NOT EXISTS (SELECT 1 FROM %1$s WHERE idObject = $1)', r.TableName) USING r.idObject;
      EXECUTE format('UPDATE %1$s SET %2$I = CAST($2 AS %5$s), %3$I = true, %4$I = $3 WHERE idObject = $1', r.TableName, r.Name, r.Name || '#DEFINED', r.Name || '#COMMENT',
          (SELECT format_type(A.atttypid, A.atttypmod) FROM pg_attribute A WHERE A.attrelid = r.TableName::regclass AND A.attname = r.Name))
        USING r.idObject, r.Value, r.Comment;
    END IF;
  END LOOP;
  DELETE FROM UndoParameters WHERE nGroup = g;
END $$;
GO
