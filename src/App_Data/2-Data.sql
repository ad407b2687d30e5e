-- First rows that the code's fixed keys name: the root role and the root permission group (999),
-- the administrator, a role administrator, and the shipped permissions the code names: the right
-- System/User/Administrate Passwords and access id 1503 (each group has its own displayed item).
-- Groups and permissions the agency adds get keys from 100000 up (AgencyKeyStart in Web.config).
INSERT INTO AccessRole (RoleKey, RoleName, RoleDescription) VALUES (999, 'Root', 'Root of the role tree');
INSERT INTO AccessGroup (AccessGroupKey, AccessGroupName, ParentKey) VALUES (999, 'Root', 0);
INSERT INTO AccessUser (UserKey, UserName, RoleAdministrator) VALUES (1, 'admin', 'Y');
INSERT INTO AccessGroup (AccessGroupKey, AccessGroupName, ParentKey) VALUES (1, 'System', 999), (2, 'User', 1);
INSERT INTO AccessItem (AccessId, AccessName, AccessGroupKey, GroupPermission) VALUES (1, 'System', 1, 'Y'), (2, 'User', 2, 'Y'),
	(3, 'Administrate Passwords', 2, 'N'), (1503, 'User Licences', 2, 'N');
UPDATE sqlite_sequence SET seq = 99999 WHERE name IN ('AccessGroup', 'AccessItem');
