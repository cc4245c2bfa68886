-- The Web API's sign-in database: the ASP.NET Identity users table that Setup's API user goes into and the
-- site's POST /oauth/token reads (AspNetUsers, as the AuthDbContext connection names it).
-- Setup creates the database, then runs what follows from the USE line on, batch by batch (GO), on the database chosen.
USE [DraroroWebAPI]
GO
CREATE TABLE [dbo].[AspNetUsers] (
    [Id] nvarchar(128) NOT NULL PRIMARY KEY,
    [Email] nvarchar(256) NULL,
    [EmailConfirmed] bit NOT NULL,
    [PasswordHash] nvarchar(max) NULL,
    [SecurityStamp] nvarchar(max) NULL,
    [PhoneNumber] nvarchar(max) NULL,
    [PhoneNumberConfirmed] bit NOT NULL,
    [TwoFactorEnabled] bit NOT NULL,
    [LockoutEndDateUtc] datetime NULL,
    [LockoutEnabled] bit NOT NULL,
    [AccessFailedCount] int NOT NULL,
    [UserName] nvarchar(256) NOT NULL
)
GO
CREATE UNIQUE INDEX [UserNameIndex] ON [dbo].[AspNetUsers] ([UserName])
GO
