-- Schema of the AssetManage SQLite database (scripts/web.sh makes App_Data/AssetManage.db from it).
-- [Accounts] lists the accounts; each account keeps its expenses in a table of its own name.
-- [Expense] is signed: money in is positive, money out negative; the balance is their sum.
CREATE TABLE [Accounts] ([Name] TEXT NOT NULL PRIMARY KEY);
INSERT INTO [Accounts] ([Name]) VALUES ('Public');
INSERT INTO [Accounts] ([Name]) VALUES ('Family');
INSERT INTO [Accounts] ([Name]) VALUES ('Travel');

CREATE TABLE [Public] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Time] DATETIME NOT NULL, [Expense] DECIMAL(18,2) NOT NULL, [Item] TEXT);
CREATE TABLE [Family] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Time] DATETIME NOT NULL, [Expense] DECIMAL(18,2) NOT NULL, [Item] TEXT);
CREATE TABLE [Travel] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Time] DATETIME NOT NULL, [Expense] DECIMAL(18,2) NOT NULL, [Item] TEXT);

INSERT INTO [Public] ([Time], [Expense], [Item]) VALUES ('2026-01-05 09:00:00', 500.00, 'Monthly contribution');
INSERT INTO [Public] ([Time], [Expense], [Item]) VALUES ('2026-01-12 18:30:00', -42.80, 'Office supplies');
INSERT INTO [Family] ([Time], [Expense], [Item]) VALUES ('2026-01-03 10:15:00', -120.45, 'Groceries');
INSERT INTO [Travel] ([Time], [Expense], [Item]) VALUES ('2026-01-20 07:45:00', 300.00, 'Savings');
INSERT INTO [Travel] ([Time], [Expense], [Item]) VALUES ('2026-02-02 14:00:00', -89.90, 'Train tickets');
