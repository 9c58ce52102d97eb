CREATE DATABASE IF NOT EXISTS bugtracker_support;
USE bugtracker_support;

CREATE TABLE IF NOT EXISTS email_record (
  id INT AUTO_INCREMENT PRIMARY KEY,
  toemailaddress VARCHAR(255) NOT NULL,
  ccemailaddress VARCHAR(255) NOT NULL DEFAULT '',
  bccemailaddress VARCHAR(255) NOT NULL DEFAULT '',
  url VARCHAR(500) NOT NULL,
  TYPE VARCHAR(50) NOT NULL DEFAULT '',
  isSent INT NOT NULL DEFAULT 0,
  dtSent DATETIME NULL,
  ErrorCount INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS invoicemaster (
  InvoiceNo VARCHAR(50) PRIMARY KEY,
  ClientName VARCHAR(255) NOT NULL,
  fromdate DATE NOT NULL,
  todate DATE NOT NULL,
  Amount DECIMAL(12,2) NOT NULL DEFAULT 0,
  IsDispatch INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS email_record_invoice (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  InvoiceNo VARCHAR(50) NOT NULL,
  EmailAddress VARCHAR(255) NOT NULL DEFAULT '',
  EmailAddress_CC VARCHAR(255) NOT NULL DEFAULT '',
  IsSent INT NOT NULL DEFAULT 0,
  dtSent DATETIME NULL,
  ErrorCount INT NOT NULL DEFAULT 0
);

DROP PROCEDURE IF EXISTS sp_InvoiceEmail_Record;
CREATE PROCEDURE sp_InvoiceEmail_Record()
  SELECT ID, InvoiceNo, EmailAddress, EmailAddress_CC FROM email_record_invoice WHERE IsSent = 0 ORDER BY ID;

DROP PROCEDURE IF EXISTS sp_InvoiceEmail_Excel;
CREATE PROCEDURE sp_InvoiceEmail_Excel(IN pInvoiceNo VARCHAR(50))
  SELECT InvoiceNo, ClientName, fromdate, todate, Amount FROM invoicemaster WHERE InvoiceNo = pInvoiceNo;
