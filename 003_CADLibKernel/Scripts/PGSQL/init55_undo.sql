-- The library database on PostgreSQL: the undo log.

-- ==== (issue 26: undo) ====
GO
