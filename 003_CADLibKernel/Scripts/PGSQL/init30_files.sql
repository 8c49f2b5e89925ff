-- The library database on PostgreSQL: files, their types, categories and parameters.

-- ==== (issue 24: files) ====
GO
