-- Creates the Machine_Monitoring database with the tables that the LINQ to SQL classes map:
-- dbo.MM_C_Shape (ShapeClass), dbo.MM_C_Layout (LayoutClass),
-- dbo.MM_C_LayoutItems (LayoutItem) and dbo.MM_C_LayoutTexts (LayoutTexts).
-- Run: sqlcmd -S localhost\SQLEXPRESS -E -i Machine_Monitoring.sql
IF DB_ID(N'Machine_Monitoring') IS NULL
    CREATE DATABASE Machine_Monitoring;
GO

USE Machine_Monitoring;
GO

CREATE TABLE dbo.MM_C_Shape
(
    id          INT IDENTITY NOT NULL CONSTRAINT PK_MM_C_Shape PRIMARY KEY,
    Name        NVARCHAR(50) NOT NULL,
    Description NVARCHAR(250) NULL,
    DateFrom    DATE NOT NULL,
    DateTo      DATE NULL,
    Shape       IMAGE NULL,
    InsDate     DATE NULL,
    InsUser     NVARCHAR(20) NULL
);
GO

CREATE TABLE dbo.MM_C_Layout
(
    Id           INT IDENTITY NOT NULL CONSTRAINT PK_MM_C_Layout PRIMARY KEY,
    Name         NVARCHAR(50) NOT NULL,
    InsUser      NVARCHAR(20) NULL,
    Layout       IMAGE NULL,
    Description  NVARCHAR(250) NULL,
    OnlineWidth  INT NOT NULL,
    OnlineHeight INT NOT NULL,
    DateFrom     DATE NOT NULL,
    DateTo       DATE NULL,
    InsDate      DATE NULL,
    IsWebLayout  BIT NULL
);
GO

CREATE TABLE dbo.MM_C_LayoutItems
(
    Id            INT IDENTITY NOT NULL CONSTRAINT PK_MM_C_LayoutItems PRIMARY KEY,
    LayoutId      INT NOT NULL CONSTRAINT FK_MM_C_LayoutItems_MM_C_Layout
                      REFERENCES dbo.MM_C_Layout (Id) ON DELETE CASCADE,
    WRKCTRID      VARCHAR(14) NOT NULL,
    ShapeId       INT NOT NULL,
    Online_X      INT NOT NULL,
    Online_Y      INT NOT NULL,
    LCD_Scale     DECIMAL(18,0) NULL,
    Monitor_Scale DECIMAL(18,0) NULL
);
GO

CREATE TABLE dbo.MM_C_LayoutTexts
(
    Id       INT IDENTITY NOT NULL CONSTRAINT PK_MM_C_LayoutTexts PRIMARY KEY,
    LayoutId INT NULL CONSTRAINT FK_MM_C_LayoutTexts_MM_C_Layout
                 REFERENCES dbo.MM_C_Layout (Id) ON DELETE CASCADE,
    TextCz   VARCHAR(30) NULL,
    TextEn   VARCHAR(30) NULL,
    Number   VARCHAR(10) NULL,
    Online_X INT NULL,
    Online_Y INT NULL
);
GO
