-- Stand-in for the cash-desk host: the tables and columns of its database that the plug-in's queries read.
create table SALES (SAreaID integer, SystemID integer, SessID integer, SalesPrice numeric, SalesRefund integer, SalesTag integer, SalesType integer, SalesCanc integer);
create table SESS (SessID integer, SAreaID integer, SystemID integer, WorkDayID integer);
create table CASHIO (SAreaID integer, SystemID integer, SessID integer, CashIoSum numeric, CashIoNP integer, DelFlag integer);
create table ZREP (SAreaID integer, SystemID integer, WorkDayID integer, ZRepTime integer, ZREPEXTSUMS text);
create table SYSLOG (SAreaID integer, SystemID integer, SessID integer, SRecNum integer, Seq integer, EventCode integer, EventTime integer);
create table FIRM (FirmID integer, DelFlag integer);
create table FIRMHIST (FirmID integer, EntityDate text);
create table SAREA (SAreaID integer, WarehouseID integer);
create table WAREHOUSE (WarehouseID integer, FirmID integer);
create table SAREAFIRM (SAreaID integer, FirmID integer, DelFlag integer);
create table BARC (PrefixLen integer, BarcMask text, DelFlag integer);
create table ART (ArtID integer, ArtCode integer, DelFlag integer);
create table PACK (ArtID integer, DDef integer, PackDType integer, DelFlag integer);
