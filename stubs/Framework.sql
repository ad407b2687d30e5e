-- Tables of the framework stand-in: the references that criteria and components follow, and saved settings.
CREATE TABLE DataReferences (Entity TEXT NOT NULL, Property TEXT NOT NULL, Col TEXT NOT NULL, Target TEXT NOT NULL, TargetCol TEXT NOT NULL, PRIMARY KEY (Entity, Property));
CREATE TABLE Settings (Name TEXT PRIMARY KEY, Value TEXT, ChangedBy TEXT);
