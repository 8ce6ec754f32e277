-- The example's database for MariaDB (stand-in for the SQL Server the library targets): table
-- Customer and the procedures DomainModel.Core calls, named sp_{Table}_{Action}. Loading it again
-- keeps the rows.
CREATE TABLE IF NOT EXISTS Customer (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Account_ID INT NULL,
  Name VARCHAR(50) NOT NULL,
  IsActive BOOL NOT NULL DEFAULT 1,
  Users_ID INT NULL
);

DROP PROCEDURE IF EXISTS sp_Customer_Insert;
DROP PROCEDURE IF EXISTS sp_Customer_Update;
DROP PROCEDURE IF EXISTS sp_Customer_SelectByKey;
DROP PROCEDURE IF EXISTS sp_Customer_SelectAll;
DROP PROCEDURE IF EXISTS sp_Customer_ToggleActivation;
DROP PROCEDURE IF EXISTS sp_Customer_Search;

DELIMITER //
-- Parameters are matched to the entity's members and the standard parameters by name.
CREATE PROCEDURE sp_Customer_Insert(Name VARCHAR(50), IsActive BOOL, Account_ID INT, Users_ID INT)
BEGIN
  IF EXISTS (SELECT 1 FROM Customer c WHERE c.Name = Name) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DUPLICATE Name';
  END IF;
  INSERT INTO Customer (Account_ID, Name, IsActive, Users_ID) VALUES (Account_ID, Name, IsActive, Users_ID);
  SELECT c.ID FROM Customer c WHERE c.ID = LAST_INSERT_ID();
END //

CREATE PROCEDURE sp_Customer_Update(ID INT, Name VARCHAR(50), IsActive BOOL, Users_ID INT)
BEGIN
  IF EXISTS (SELECT 1 FROM Customer c WHERE c.Name = Name AND c.ID <> ID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DUPLICATE Name';
  END IF;
  UPDATE Customer c SET c.Name = Name, c.IsActive = IsActive, c.Users_ID = Users_ID WHERE c.ID = ID;
END //

CREATE PROCEDURE sp_Customer_SelectByKey(p_ID INT)
BEGIN
  SELECT c.ID, c.Name, c.IsActive FROM Customer c WHERE c.ID = p_ID;
END //

CREATE PROCEDURE sp_Customer_SelectAll(p_ExcludeInactive BOOL)
BEGIN
  SELECT c.ID, c.Name, c.IsActive FROM Customer c
  WHERE p_ExcludeInactive IS NULL OR NOT p_ExcludeInactive OR c.IsActive
  ORDER BY c.ID;
END //

CREATE PROCEDURE sp_Customer_ToggleActivation(p_Users_ID INT, p_ID INT, p_IsActive BOOL)
BEGIN
  UPDATE Customer c SET c.IsActive = p_IsActive, c.Users_ID = p_Users_ID WHERE c.ID = p_ID;
END //

-- Builds the page from what the search provider sends. The SQL Server table hint the provider
-- writes is dropped; the preamble (common table expressions, without the leading ';' that T-SQL
-- needs) goes before the SELECT. Without an accurate row count, one row more than the page is
-- returned to show that more pages exist.
CREATE PROCEDURE sp_Customer_Search(SearchID CHAR(36), AccountID INT, TimeZone VARCHAR(50),
  Columns TEXT, FromWhereClause TEXT, SortClause TEXT, PageLength INT, DesiredPage INT,
  AccurateRowCountNeeded BOOL, Preamble TEXT,
  OUT MorePagesExist BOOL, OUT TotalRows BIGINT, OUT TotalPages INT)
BEGIN
  DECLARE fromWhere TEXT DEFAULT REPLACE(FromWhereClause, ' WITH (NOLOCK)', '');
  DECLARE cols TEXT DEFAULT TRIM(TRAILING ', ' FROM IFNULL(Columns, ''));
  DECLARE pre TEXT DEFAULT TRIM(LEADING ';' FROM IFNULL(Preamble, ''));
  SET @dm_search_sql = CONCAT(pre, ' SELECT COUNT(*) INTO @dm_search_total FROM ', fromWhere);
  PREPARE countStatement FROM @dm_search_sql;
  EXECUTE countStatement;
  DEALLOCATE PREPARE countStatement;
  SET TotalRows = @dm_search_total;
  SET TotalPages = IF(IFNULL(PageLength, 0) = 0, 1, CEIL(@dm_search_total / PageLength));
  SET MorePagesExist = IFNULL(PageLength, 0) > 0 AND (DesiredPage + 1) * PageLength < @dm_search_total;
  SET @dm_search_sql = CONCAT(pre, ' SELECT Customer.*', IF(cols = '', '', CONCAT(', ', cols)),
    ' FROM ', fromWhere,
    IF(IFNULL(SortClause, '') = '', '', CONCAT(' ORDER BY ', SortClause)),
    IF(IFNULL(PageLength, 0) = 0, '', CONCAT(' LIMIT ', DesiredPage * PageLength, ', ', PageLength + IF(AccurateRowCountNeeded, 0, 1))));
  PREPARE pageStatement FROM @dm_search_sql;
  EXECUTE pageStatement;
  DEALLOCATE PREPARE pageStatement;
END //
DELIMITER ;
