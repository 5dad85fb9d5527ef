-- catalog: BatchAdmin
-- Sample data for runs and tests. Both accounts have the password "x".
-- 1759332931 sampleadmin has the admin privilege, 693718806 sampleuser has not; each has a MyDB
-- MyDB_<wsid> on mydbhost1. Target SKY (catalog SkyData) has a quick queue (skyq, 1) and a long one
-- (skyl, 500); MYDB has mydbq (1) and mydbl (500). Group samplegroup (owner sampleadmin, both members)
-- publishes sampleadmin's table stars, readable by sampleuser as samplegroup.sampleadmin.stars.

insert into mydbhosts (mydbhost, server, usr, [user], pass, connectionstring)
values ('mydbhost1', 'localhost', 'sa', 'sa', 'sa', 'Data Source=localhost;User ID=sa;Password=sa')

insert into users (webservicesid, userid, name, email, pwencrypted, privileges, timecreated, createdby, emaillevel,
	mydbhost, mydbname, mydbminsize, mydbmaxsize, lastmodified, gvisible)
values (1759332931, 'sampleadmin', 'Sample Admin', 'admin@example.org', '11F6AD8EC52A2984ABAAFD7C3B516503785C2072', 'admin',
	getdate(), -1, 0, 'mydbhost1', 'MyDB_1759332931', 10, 500, getdate(), 1)
insert into users (webservicesid, userid, name, email, pwencrypted, privileges, timecreated, createdby, emaillevel,
	mydbhost, mydbname, mydbminsize, mydbmaxsize, lastmodified, gvisible)
values (693718806, 'sampleuser', 'Sample User', 'user@example.org', '11F6AD8EC52A2984ABAAFD7C3B516503785C2072', '',
	getdate(), -1, 0, 'mydbhost1', 'MyDB_693718806', 10, 500, getdate(), 1)

insert into servers (name, target, queue, execlimit, host, cat, usr, [password], cstringextra, privs, rank, type)
values ('skyq', 'SKY', 1, 4, 'localhost', 'SkyData', 'sa', 'sa', '', '', 1, 0)
insert into servers (name, target, queue, execlimit, host, cat, usr, [password], cstringextra, privs, rank, type)
values ('skyl', 'SKY', 500, 2, 'localhost', 'SkyData', 'sa', 'sa', '', '', 1, 0)
insert into servers (name, target, queue, execlimit, host, cat, usr, [password], cstringextra, privs, rank, type)
values ('mydbq', 'MYDB', 1, 4, 'localhost', '', 'sa', 'sa', '', '', 1, 0)
insert into servers (name, target, queue, execlimit, host, cat, usr, [password], cstringextra, privs, rank, type)
values ('mydbl', 'MYDB', 500, 2, 'localhost', '', 'sa', 'sa', '', '', 1, 0)

insert into groups (name, description, owner) values ('samplegroup', 'A sample group', 1759332931)
insert into groupmembers (gid, webservicesid, status) select gid, 1759332931, 2 from groups where name = 'samplegroup'
insert into groupmembers (gid, webservicesid, status) select gid, 693718806, 2 from groups where name = 'samplegroup'
insert into grouptables (gid, webservicesid, tablename) select gid, 1759332931, 'stars' from groups where name = 'samplegroup'
