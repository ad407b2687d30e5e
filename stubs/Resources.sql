-- Tables of the Resources replacement: employees.
CREATE TABLE Employee (EmployeeKey INTEGER PRIMARY KEY AUTOINCREMENT, EmployeeID TEXT NOT NULL UNIQUE, FirstName TEXT, LastName TEXT,
	Department TEXT, Section TEXT, State TEXT, City TEXT, SupervisorID TEXT, ExpireDate TEXT);
