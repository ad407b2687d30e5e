-- The Access Control module's tables. Keys are assigned by the database; bool columns hold 'Y' or 'N'.
CREATE TABLE AccessRole (RoleKey INTEGER PRIMARY KEY AUTOINCREMENT, RoleName TEXT NOT NULL, RoleDescription TEXT);
CREATE TABLE SubRole (SubRoleKey INTEGER PRIMARY KEY AUTOINCREMENT, RoleKey INTEGER NOT NULL REFERENCES AccessRole, ParentRoleKey INTEGER NOT NULL REFERENCES AccessRole);
CREATE TABLE AccessUser (UserKey INTEGER PRIMARY KEY AUTOINCREMENT, UserName TEXT NOT NULL UNIQUE, WindowsName TEXT, EmployeeID TEXT,
	RoleAdministrator TEXT NOT NULL DEFAULT 'N', AuthorizationCode TEXT, PasswordExpireDate TEXT, LoginAttempts INTEGER NOT NULL DEFAULT 0);
CREATE TABLE PasswordHistory (PasswordHistoryKey INTEGER PRIMARY KEY AUTOINCREMENT, UserKey INTEGER NOT NULL REFERENCES AccessUser ON DELETE CASCADE, AuthorizationCode TEXT);
CREATE TABLE RoleUser (RoleUserKey INTEGER PRIMARY KEY AUTOINCREMENT, RoleKey INTEGER NOT NULL REFERENCES AccessRole, UserKey INTEGER NOT NULL REFERENCES AccessUser);
CREATE TABLE AccessGroup (AccessGroupKey INTEGER PRIMARY KEY AUTOINCREMENT, AccessGroupName TEXT NOT NULL, ParentKey INTEGER NOT NULL,
	IsVirtual TEXT NOT NULL DEFAULT 'N', SourceGroupKey INTEGER NOT NULL DEFAULT 0, Display TEXT NOT NULL DEFAULT 'Y', LowVersion TEXT, HighVersion TEXT);
CREATE TABLE AccessItem (AccessId INTEGER PRIMARY KEY AUTOINCREMENT, AccessName TEXT NOT NULL, AccessGroupKey INTEGER NOT NULL REFERENCES AccessGroup,
	GroupPermission TEXT NOT NULL DEFAULT 'N', LowVersion TEXT, HighVersion TEXT);
CREATE TABLE RoleRight (RoleRightKey INTEGER PRIMARY KEY AUTOINCREMENT, RoleKey INTEGER NOT NULL REFERENCES AccessRole, AccessId INTEGER NOT NULL REFERENCES AccessItem);
INSERT INTO DataReferences VALUES
	('SubRole', 'Role', 'RoleKey', 'AccessRole', 'RoleKey'),
	('SubRole', 'RoleParent', 'ParentRoleKey', 'AccessRole', 'RoleKey'),
	('RoleUser', 'Role', 'RoleKey', 'AccessRole', 'RoleKey'),
	('RoleUser', 'User', 'UserKey', 'AccessUser', 'UserKey'),
	('AccessUser', 'Employee', 'EmployeeID', 'Employee', 'EmployeeID'),
	('AccessGroup', 'AccessGroupParent', 'ParentKey', 'AccessGroup', 'AccessGroupKey'),
	('AccessItem', 'AccessGroup', 'AccessGroupKey', 'AccessGroup', 'AccessGroupKey'),
	('RoleRight', 'Role', 'RoleKey', 'AccessRole', 'RoleKey'),
	('RoleRight', 'AccessId', 'AccessId', 'AccessItem', 'AccessId');
