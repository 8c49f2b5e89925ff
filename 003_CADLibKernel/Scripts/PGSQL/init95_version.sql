-- The library database on PostgreSQL: the version and revision this program's scripts make
-- (Upgrade/UpgradeInfo.xml names the properties), run last; an upgrade runs it again.
SELECT spSetDbInfo('DBVERSION', '1.0');
SELECT spSetDbInfo('DBREV', '1');
SELECT spSetDbInfo('INTERNET', '1');
GO
