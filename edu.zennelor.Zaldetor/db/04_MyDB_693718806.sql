-- catalog: MyDB_693718806
-- The sample MyDB of account 693718806.
create table stars (id int, ra float, dec float, mag float, name varchar(50))
insert into stars (id, ra, dec, mag, name) values (1, 170.4916, -73.9177, 19.22, 'star1')
insert into stars (id, ra, dec, mag, name) values (2, 311.5743, 8.5750, 11.60, 'star2')
insert into stars (id, ra, dec, mag, name) values (3, 327.1933, 13.0260, 18.59, 'star3')
insert into stars (id, ra, dec, mag, name) values (4, 305.2959, 1.5070, 12.97, 'star4')
insert into stars (id, ra, dec, mag, name) values (5, 215.6085, -12.4123, 9.94, 'star5')
