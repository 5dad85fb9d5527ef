-- catalog: MyDB_1759332931
-- The sample MyDB of account 1759332931.
create table stars (id int, ra float, dec float, mag float, name varchar(50))
insert into stars (id, ra, dec, mag, name) values (1, 84.9773, -71.4301, 12.75, 'star1')
insert into stars (id, ra, dec, mag, name) values (2, 55.7900, -78.0273, 12.82, 'star2')
insert into stars (id, ra, dec, mag, name) values (3, 330.4638, 54.0814, 17.18, 'star3')
insert into stars (id, ra, dec, mag, name) values (4, 79.8941, 6.6024, 11.32, 'star4')
insert into stars (id, ra, dec, mag, name) values (5, 62.1592, -70.8870, 10.57, 'star5')
insert into stars (id, ra, dec, mag, name) values (6, 333.8912, 59.2056, 17.68, 'star6')
insert into stars (id, ra, dec, mag, name) values (7, 288.1612, -55.1816, 11.72, 'star7')
insert into stars (id, ra, dec, mag, name) values (8, 225.7112, 41.7410, 18.26, 'star8')
insert into stars (id, ra, dec, mag, name) values (9, 316.8183, -74.3907, 15.27, 'star9')
insert into stars (id, ra, dec, mag, name) values (10, 241.8125, 1.0717, 10.13, 'star10')
