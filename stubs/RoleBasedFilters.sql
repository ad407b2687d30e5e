-- Tables of the RoleBasedFilters replacement: row filters on tables, and the roles they apply to.
CREATE TABLE RoleBasedTableFilter (RoleBasedTableFilterKey INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, Description TEXT, Enabled TEXT NOT NULL DEFAULT 'Y', TableName TEXT);
CREATE TABLE RoleBasedTableFilterRole (RoleBasedTableFilterRoleKey INTEGER PRIMARY KEY AUTOINCREMENT, AccessRole INTEGER NOT NULL, RoleBasedTableFilterKey INTEGER NOT NULL REFERENCES RoleBasedTableFilter);
INSERT INTO DataReferences VALUES ('RoleBasedTableFilterRole', 'RoleBasedTableFilter', 'RoleBasedTableFilterKey', 'RoleBasedTableFilter', 'RoleBasedTableFilterKey');
