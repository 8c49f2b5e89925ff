-- The library database on PostgreSQL: copying objects.

-- ==== (issue 21: copying objects) ====
GO
