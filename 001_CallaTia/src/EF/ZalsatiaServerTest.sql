-- Schema (SQL Server, T-SQL) of the tables that CallaTia reads: the seven entity sets of the
-- ZalsatiaServerTestEntities model (ZalsatiaServerTestModel.csdl/.ssdl/.msl) and the order
-- tables abwebcomc and abwebcome that DbHelper.GetProjectList joins in raw SQL.
-- Run it on an empty database named ZalsatiaServerTest (see App.config), e.g.
--   sqlcmd -S localhost -E -Q "CREATE DATABASE ZalsatiaServerTest"
--   sqlcmd -S localhost -E -d ZalsatiaServerTest -i ZalsatiaServerTest.sql

CREATE TABLE dbo.CustomCaptions (
    Capt_ID      int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Capt_Family  nvarchar(50)  NULL,
    Capt_Code    nvarchar(50)  NULL,
    Capt_FR      nvarchar(250) NULL,
    Capt_Deleted bit           NULL,
    Capt_Order   int           NULL
);

CREATE TABLE dbo.ReservedProjects (
    Rese_ID        int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Rese_UserID    int NULL,
    Rese_ProjectID int NULL
);

CREATE TABLE dbo.SRV_WorkshopProject (
    Proj_ID         nvarchar(50) NOT NULL PRIMARY KEY,
    Proj_Date       datetime     NULL,
    Proj_Ref        nvarchar(50) NULL,
    Proj_Type       nvarchar(50) NULL,
    Proj_OrderNo    nvarchar(50) NULL,
    Proj_Status     nvarchar(50) NULL,
    Proj_3DStatus   nvarchar(50) NULL,
    Proj_ShoeNumber decimal(5,1) NULL,
    Proj_Deleted    bit          NULL
);

CREATE TABLE dbo.SRV_WorkhshopProject_HollowingFilling (
    PrHf_ID                  nvarchar(50)  NOT NULL PRIMARY KEY,
    PrHf_ProjectID           nvarchar(50)  NULL
        CONSTRAINT FK_HollowingFilling_WorkshopProject REFERENCES dbo.SRV_WorkshopProject (Proj_ID),
    PrHf_MACHollowingID      int           NOT NULL,
    PrHf_Foot                nvarchar(10)  NULL,
    PrHf_Comment             nvarchar(500) NULL,
    PrHf_MaterialID          int           NULL,
    PrHf_Thickness           decimal(18,2) NULL,
    PrHf_Price               decimal(18,2) NULL,
    PrHf_MaterialDescription nvarchar(250) NULL,
    PrHf_Type                nvarchar(50)  NULL
);

CREATE TABLE dbo.SRV_WorkshopProject_Piece (
    PrPi_ID nvarchar(50) NOT NULL PRIMARY KEY
);

CREATE TABLE dbo.SRV_WorkshopProject_ThermoPieces (
    PrTp_ID nvarchar(50) NOT NULL PRIMARY KEY
);

-- One row per station (Post_PCName = the machine name), with its type CF, ISO or SM.
CREATE TABLE dbo.Posts (
    Post_ID                int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Post_PCName            nvarchar(100) NULL,
    Post_ManifacturingType nvarchar(10)  NULL
);

-- Orders (heads) and their lines; a line's ProjectRef is a project's Proj_Ref.
CREATE TABLE dbo.abwebcome (
    NoCommande            nvarchar(50) NOT NULL PRIMARY KEY,
    DateCreation          datetime     NULL,
    DateSouhaiteePlustard datetime     NULL,
    CodeClient            nvarchar(50) NULL
);

CREATE TABLE dbo.abwebcomc (
    NoCommande nvarchar(50) NOT NULL REFERENCES dbo.abwebcome (NoCommande),
    ProjectRef nvarchar(50) NOT NULL,
    PRIMARY KEY (NoCommande, ProjectRef)
);
