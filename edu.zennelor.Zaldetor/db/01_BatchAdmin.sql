-- catalog: BatchAdmin
-- The jobs catalog: accounts, MyDB hosts, servers (targets and their queues), jobs, groups,
-- service heartbeats, notes, and the reference rows of status and output.

create table users (
	webservicesid bigint primary key,
	userid varchar(32),
	name varchar(80),
	email varchar(80),
	pwencrypted varchar(50),      -- ZaldetorUsers.HashPassword: SHA-1 of the password, upper-case hex
	privileges varchar(200),      -- contains "admin" for administrators
	timecreated datetime,
	createdby bigint,
	emaillevel int,
	mydbhost varchar(50),         -- mydbhosts.mydbhost
	mydbname varchar(100),        -- the user's MyDB catalog, MyDB_<webservicesid>
	mydbminsize int,
	mydbmaxsize int,
	lastmodified datetime,
	gvisible bit
)

create table mydbhosts (
	mydbhost varchar(50) primary key,
	server varchar(100),
	usr varchar(50),
	[user] varchar(50),
	pass varchar(50),
	connectionstring varchar(500)
)

-- A target (context) has quick queues (queue < 5) and long ones (queue >= 5); target MYDB is the users' MyDBs.
create table servers (
	name varchar(50) primary key,
	target varchar(50),
	queue int,
	execlimit int,
	host varchar(100),
	cat varchar(100),
	usr varchar(50),
	[password] varchar(50),
	cstringextra varchar(200),
	privs varchar(200),
	rank int,
	type int
)

create table jobs (
	jobid bigint identity(1,1) primary key,
	webservicesid bigint,
	target varchar(100),
	estimate int,                 -- the queue the job runs in
	status int,                   -- status.status
	query varchar(max),
	modifiedquery varchar(max),   -- FilterPower.QueryToQueries of query
	taskname varchar(255),
	hostip varchar(100),          -- servers.name of the chosen queue
	created_table varchar(255),
	outputtype varchar(50),       -- QUERY for query jobs, else output.outputtype
	params varchar(1000),
	outputloc varchar(1000),
	message varchar(4000),
	rows bigint,
	timesubmit datetime,
	vtimesubmit datetime,
	timestart datetime,
	timeend datetime,
	sendemail int,
	autocomplete int,
	visibility int
)

create table status (
	status int primary key,
	text varchar(50),
	html varchar(200)
)

create table output (
	outputtype varchar(50) primary key,
	description varchar(200),
	visible int                   -- >= 5 quick output types, >= 10 also long ones
)

create table groups (
	gid bigint identity(1,1) primary key,
	name varchar(100),
	description varchar(1000),
	owner bigint
)

-- status 2: member
create table groupmembers (
	gid bigint,
	webservicesid bigint,
	status int
)

create table grouptables (
	gid bigint,
	webservicesid bigint,
	tablename varchar(255)
)

create table servicestatus (
	name varchar(100) primary key,
	description varchar(255),
	panicminutes int,
	lastcycle datetime,
	state varchar(50)
)

create table notes (
	noteid bigint identity(1,1) primary key,
	webservicesid bigint,
	context varchar(100),
	objname varchar(255),
	objtype int,                  -- ZaldetorDBObjType
	note varchar(4000),
	timecreated datetime
)

insert into status (status, text, html) values (0, 'Ready', '<font color="gray">Ready</font>')
insert into status (status, text, html) values (1, 'Started', '<font color="blue">Started</font>')
insert into status (status, text, html) values (2, 'Canceling', '<font color="orange">Canceling</font>')
insert into status (status, text, html) values (3, 'Cancelled', '<font color="orange">Cancelled</font>')
insert into status (status, text, html) values (4, 'Failed', '<font color="red">Failed</font>')
insert into status (status, text, html) values (5, 'Finished', '<font color="green">Finished</font>')

insert into output (outputtype, description, visible) values ('CSV', 'Comma separated values', 10)
insert into output (outputtype, description, visible) values ('VOTABLE', 'VOTable XML', 10)
insert into output (outputtype, description, visible) values ('DATASET', 'DataSet XML', 10)
