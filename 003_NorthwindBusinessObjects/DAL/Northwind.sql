-- Northwind schema for SQLite: the tables the business objects read, with their keys.
-- RegionID values are those of the NorthwindBusinessObjects.Region enum.
CREATE TABLE Region (
  RegionID INT NOT NULL PRIMARY KEY,
  RegionDescription NVARCHAR(50) NOT NULL
);
CREATE TABLE Territories (
  TerritoryID NVARCHAR(20) NOT NULL PRIMARY KEY,
  TerritoryDescription NVARCHAR(50) NOT NULL,
  RegionID INT NOT NULL REFERENCES Region (RegionID)
);
CREATE TABLE Employees (
  EmployeeID INTEGER PRIMARY KEY AUTOINCREMENT,
  LastName NVARCHAR(20) NOT NULL,
  FirstName NVARCHAR(10) NOT NULL,
  Title NVARCHAR(30),
  TitleOfCourtesy NVARCHAR(25),
  BirthDate DATETIME,
  HireDate DATETIME,
  Address NVARCHAR(60),
  City NVARCHAR(15),
  Region NVARCHAR(15),
  PostalCode NVARCHAR(10),
  Country NVARCHAR(15),
  HomePhone NVARCHAR(24),
  Extension NVARCHAR(4),
  Photo IMAGE,
  Notes NTEXT,
  ReportsTo INT REFERENCES Employees (EmployeeID),
  PhotoPath NVARCHAR(255)
);
CREATE TABLE EmployeeTerritories (
  EmployeeID INT NOT NULL REFERENCES Employees (EmployeeID),
  TerritoryID NVARCHAR(20) NOT NULL REFERENCES Territories (TerritoryID),
  PRIMARY KEY (EmployeeID, TerritoryID)
);
INSERT INTO Region (RegionID, RegionDescription) VALUES (1, 'Eastern'), (2, 'Western'), (3, 'Northern'), (4, 'Southern');
