-- catalog: MyDB_1759332931
-- The table plotter (003) describes columns of the MyDB tables here, as table_cube_interface.GetDimension
-- reads them: type 0 SHALLOW, 1 DEEP, 2 MEASURE.
create table dimensions (name varchar(50), type int, relations varchar(100), pkeyh varchar(100))
insert into dimensions (name, type, relations, pkeyh) values ('id', 0, null, null)
insert into dimensions (name, type, relations, pkeyh) values ('ra', 0, null, null)
insert into dimensions (name, type, relations, pkeyh) values ('dec', 0, null, null)
insert into dimensions (name, type, relations, pkeyh) values ('mag', 0, null, null)
