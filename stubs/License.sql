-- Table of the License replacement: licence seats given to users.
CREATE TABLE UserLicense (UserLicenseKey INTEGER PRIMARY KEY AUTOINCREMENT, UserKey INTEGER NOT NULL, LicenseKey INTEGER NOT NULL, EncryptedContent TEXT);
