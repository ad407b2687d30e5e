-- First rows that the code's fixed keys name: the root role and the root permission group (999),
-- and the administrator, a role administrator.
INSERT INTO AccessRole (RoleKey, RoleName, RoleDescription) VALUES (999, 'Root', 'Root of the role tree');
INSERT INTO AccessGroup (AccessGroupKey, AccessGroupName, ParentKey) VALUES (999, 'Root', 0);
INSERT INTO AccessUser (UserKey, UserName, RoleAdministrator) VALUES (1, 'admin', 'Y');
