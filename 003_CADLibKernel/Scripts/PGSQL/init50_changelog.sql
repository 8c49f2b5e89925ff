-- The library database on PostgreSQL: the change log.

-- The session's change log is on while its logging triggers are (cadlib.disable_triggers = 0).
CREATE FUNCTION spEnableChangeLog(enable boolean) RETURNS void LANGUAGE sql AS $$
  SELECT set_config('cadlib.disable_triggers', CASE WHEN enable THEN '0' ELSE '1' END, false)
$$;
GO

-- ==== (change log) ====

-- The log: one row per change of an object or of a parameter value (ChangeType 1 the value, 2 the
-- comment), written by the logging triggers and by spCreateChangeLogRecord.
CREATE TABLE ChangeLog (
  idChangeLog serial,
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

-- The log is on unless the session switched it off.
CREATE OR REPLACE FUNCTION IsChangeLogEnabled(OUT enabled boolean) LANGUAGE sql STABLE AS $$
  SELECT coalesce(current_setting('cadlib.disable_triggers', true), '') <> '1'
$$;

CREATE OR REPLACE FUNCTION fnObjectNewDate() RETURNS timestamptz LANGUAGE sql STABLE AS $$
  SELECT now()
$$;

-- The session's user (CadLibUser of its session, else the login's row of SysUsers, else 0).
CREATE OR REPLACE FUNCTION spGetCurrentUser() RETURNS int LANGUAGE plpgsql STABLE AS $$
DECLARE id int;
BEGIN
  IF to_regclass('pg_temp.cadlibuser') IS NOT NULL THEN
    SELECT U.idUser INTO id FROM CadLibUser U WHERE U.nGroup = 0;
  END IF;
  RETURN coalesce(id, sysCurrentUserId(), 0);
END $$;

CREATE OR REPLACE FUNCTION spCreateChangeLogRecord(Operation varchar, ChangeType int, OldValue text, NewValue text) RETURNS void LANGUAGE sql AS $$
  INSERT INTO ChangeLog (dtTimeStamp, idUser, Operation, ChangeType, OldValue, NewValue)
  VALUES (fnObjectNewDate(), spGetCurrentUser(), Operation, ChangeType, OldValue, NewValue)
$$;

-- Logging triggers of the tables Exchange.xml marks logging="1": Objects (its name) and the
-- parameter value tables (value and comment, by parameter name); a deleted value goes to the undo
-- log too, as 008's triggers of the parameter data tables do.
CREATE FUNCTION tfObjectsChangeLog() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF NOT IsChangeLogEnabled() THEN
    RETURN NULL;
  END IF;
  IF TG_OP = 'INSERT' THEN
    INSERT INTO ChangeLog (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, NewValue)
    VALUES (fnObjectNewDate(), spGetCurrentUser(), 'I', NEW.UID, 1, 'Objects', 'Name', NEW.Name);
  ELSIF TG_OP = 'DELETE' THEN
    INSERT INTO ChangeLog (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, OldValue)
    VALUES (fnObjectNewDate(), spGetCurrentUser(), 'D', OLD.UID, 1, 'Objects', 'Name', OLD.Name);
  ELSIF NEW.Name IS DISTINCT FROM OLD.Name THEN
    INSERT INTO ChangeLog (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, OldValue, NewValue)
    VALUES (fnObjectNewDate(), spGetCurrentUser(), 'U', NEW.UID, 1, 'Objects', 'Name', OLD.Name, NEW.Name);
  END IF;
  RETURN NULL;
END $$;
CREATE TRIGGER tr_Objects AFTER INSERT OR UPDATE OR DELETE ON Objects FOR EACH ROW EXECUTE FUNCTION tfObjectsChangeLog();

-- Arguments: the table's name and its column of UndoParameters.
CREATE FUNCTION tfParametersChangeLog() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE
  row record;
  uid uuid;
  pname varchar;
  log varchar := 'INSERT INTO ChangeLog (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, OldValue, NewValue) '
    || 'VALUES (fnObjectNewDate(), spGetCurrentUser(), $1, $2, $3, $4, $5, $6, $7)';
BEGIN
  IF NOT IsChangeLogEnabled() THEN
    RETURN NULL;
  END IF;
  IF TG_OP = 'DELETE' THEN
    row := OLD;
  ELSE
    row := NEW;
  END IF;
  SELECT S.UID INTO uid FROM ObjectsShadow S WHERE S.idObject = row.idObject;
  SELECT D.Name INTO pname FROM ParamDefs D WHERE D.idParamDef = row.idParamDef;
  IF TG_OP = 'INSERT' THEN
    EXECUTE log USING 'I', uid, 1, TG_ARGV[0], pname, NULL::text, NEW.Value::text;
  ELSIF TG_OP = 'DELETE' THEN
    EXECUTE log USING 'D', uid, 1, TG_ARGV[0], pname, OLD.Value::text, NULL::text;
    IF fnUndoLogDisabled() = false AND uid IS NOT NULL THEN
      EXECUTE format('INSERT INTO UndoParameters (ParamDefName, ObjectUID, %s, Comment, nGroup) VALUES ($1, $2, $3, $4, $5)', TG_ARGV[1])
      USING pname, uid, OLD.Value, OLD.Comment, spGetUndoGroup();
    END IF;
  ELSE
    IF NEW.Value IS DISTINCT FROM OLD.Value THEN
      EXECUTE log USING 'U', uid, 1, TG_ARGV[0], pname, OLD.Value::text, NEW.Value::text;
    END IF;
    IF NEW.Comment IS DISTINCT FROM OLD.Comment THEN
      EXECUTE log USING 'U', uid, 2, TG_ARGV[0], pname, OLD.Comment, NEW.Comment;
    END IF;
  END IF;
  RETURN NULL;
END $$;
CREATE TRIGGER tr_Parameters_STR AFTER INSERT OR UPDATE OR DELETE ON Parameters_STR FOR EACH ROW EXECUTE FUNCTION tfParametersChangeLog('Parameters_STR', 'Value_STR');
CREATE TRIGGER tr_Parameters_INT AFTER INSERT OR UPDATE OR DELETE ON Parameters_INT FOR EACH ROW EXECUTE FUNCTION tfParametersChangeLog('Parameters_INT', 'Value_INT');
CREATE TRIGGER tr_Parameters_DBL AFTER INSERT OR UPDATE OR DELETE ON Parameters_DBL FOR EACH ROW EXECUTE FUNCTION tfParametersChangeLog('Parameters_DBL', 'Value_DBL');
GO
