-- The library database on PostgreSQL: the change log.

-- The session's change log is on while its logging triggers are (cadlib.disable_triggers = 0).
CREATE FUNCTION spEnableChangeLog(enable boolean) RETURNS void LANGUAGE sql AS $$
  SELECT set_config('cadlib.disable_triggers', CASE WHEN enable THEN '0' ELSE '1' END, false)
$$;
GO

-- ==== (issue 26: change log) ====
GO
