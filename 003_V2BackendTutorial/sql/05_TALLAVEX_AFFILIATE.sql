USE [TALLAVEX_AFFILIATE]
GO
-- Affiliate database, read only by PromoManager.GetPromoAffiliator through GlobalConnection (three-part names):
-- a promo of an affiliator uses a template whose items are package ids (ItemId = PaketProgramID).
CREATE TABLE TemplatePromo (
  Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Nama nvarchar(255) NULL, CreatedDate datetime NULL
)
GO
CREATE TABLE TemplatePromoItem (
  Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  TemplatePromoId int NOT NULL, ItemId int NOT NULL
)
GO
CREATE TABLE AffiliatorPromo (
  Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PromoId int NOT NULL, TemplatePromoId int NOT NULL, CreatedDate datetime NULL
)
GO
