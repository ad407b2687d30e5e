-- Table of the HITS replacement: product version (project) codes.
CREATE TABLE HITSProjectCode (Code TEXT PRIMARY KEY, Name TEXT NOT NULL);
