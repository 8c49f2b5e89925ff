-- The library database on PostgreSQL: folders, directories, classifiers and filters.

-- ==== (issue 25: folders, directories, classifiers, filters) ====
GO
