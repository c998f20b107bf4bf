-- The tables of the stock count page, with their reference rows. Loading it again keeps the data already there.
create table if not exists language (LangID int primary key, CultureString varchar(20) not null, FullDateFormat varchar(50) not null,
    FullDateTimeFormat varchar(50) not null, MaterialQtyFormat varchar(50) not null);
insert ignore into language values (1, 'th-TH', 'dd/MM/yyyy', 'dd/MM/yyyy HH:mm', '#,##0.00'),
    (2, 'en-US', 'dd MMMM yyyy', 'dd MMMM yyyy HH:mm', '#,##0.00');

create table if not exists staffs (StaffID int primary key, StaffCode varchar(20) not null, StaffFirstName varchar(100) not null,
    StaffLastName varchar(100) not null);

-- UnitLargeRatio: the small units in one.
create table if not exists unitlarge (UnitLargeID int primary key, UnitLargeName varchar(100) not null, UnitLargeRatio decimal(18,4) not null);

-- UnitLargeID: the material's stock count unit.
create table if not exists materials (MaterialID int primary key, MaterialCode varchar(50) not null, MaterialName varchar(200) not null,
    UnitSmallID int not null, UnitLargeID int not null);

create table if not exists documenttype (DocumentTypeID int primary key, DocumentTypeName varchar(100) not null, MovementInStock int not null);
insert ignore into documenttype values (10, 'Carry forward', 1), (57, 'Stock count', 0), (58, 'Stock count increase', 1),
    (59, 'Stock count decrease', -1);

-- DocumentStatus: 1 working, 2 approved, 99 cancelled.
create table if not exists document (DocumentID int auto_increment primary key, ShopID int not null, DocumentTypeID int not null,
    DocumentDate date not null, DocumentStatus int not null, Remark varchar(500), InputBy int, UpdateBy int, UpdateDate datetime,
    ApproveBy int, ApproveDate datetime, CancelDate datetime, VoidBy int);

-- ProductAmount is in unit UnitID (a unitlarge). On a count: the counted amount (-1: not counted yet), and ProductDiscount the system amount.
create table if not exists docdetail (DocumentID int not null, ShopID int not null, ProductID int not null, ProductAmount decimal(18,4) not null,
    ProductDiscount decimal(18,4) not null, UnitID int not null, primary key (DocumentID, ShopID, ProductID));
