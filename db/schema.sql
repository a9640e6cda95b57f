-- Schema of the driving school database used by SimpleDBViewer.
-- Load it into an empty database: psql -d driving_school -f db/schema.sql

create schema dorritia_vs;

create type dorritia_vs.app_role as enum ('admin', 'user');

-- Passwords are stored only as this hash, built from PostgreSQL's own functions.
create function dorritia_vs.fn_hash_password(password text) returns text
    language sql immutable strict
as $$ select encode(sha256(convert_to(password, 'UTF8')), 'hex') $$;

create table dorritia_vs.driving_schools (
    school_id   serial primary key,
    school_name varchar(150) not null,
    address     varchar(300),
    phone       varchar(25)
);

create table dorritia_vs.instructors (
    instructor_id  serial primary key,
    school_id      integer not null references dorritia_vs.driving_schools (school_id),
    last_name      varchar(80) not null,
    first_name     varchar(80) not null,
    middle_name    varchar(80),
    phone          varchar(25),
    license_number varchar(30) not null
);

create table dorritia_vs.drivers (
    driver_id   serial primary key,
    school_id   integer not null references dorritia_vs.driving_schools (school_id),
    last_name   varchar(80) not null,
    first_name  varchar(80) not null,
    middle_name varchar(80),
    birth_date  date not null,
    phone       varchar(25)
);

create table dorritia_vs.exam_routes (
    route_id      serial primary key,
    route_name    varchar(120) not null,
    start_address varchar(300),
    end_address   varchar(300),
    difficulty    varchar(30) not null
);

create table dorritia_vs.traffic_inspectors (
    inspector_id serial primary key,
    last_name    varchar(80) not null,
    first_name   varchar(80) not null,
    middle_name  varchar(80),
    rank_name    varchar(80) not null
);

create table dorritia_vs.traffic_officers (
    officer_id    serial primary key,
    last_name     varchar(80) not null,
    first_name    varchar(80) not null,
    middle_name   varchar(80),
    position_name varchar(120) not null
);

create table dorritia_vs.exams (
    exam_id      serial primary key,
    driver_id    integer not null references dorritia_vs.drivers (driver_id),
    route_id     integer not null references dorritia_vs.exam_routes (route_id),
    inspector_id integer not null references dorritia_vs.traffic_inspectors (inspector_id),
    exam_date    date not null,
    result       varchar(20) not null
);

create table dorritia_vs.licenses (
    license_id     serial primary key,
    driver_id      integer not null references dorritia_vs.drivers (driver_id),
    officer_id     integer not null references dorritia_vs.traffic_officers (officer_id),
    issue_date     date not null,
    category       varchar(10) not null,
    license_number varchar(30) not null
);

create table dorritia_vs.app_users (
    user_id       serial primary key,
    login         varchar(80) not null unique,
    password_hash text not null,
    role          dorritia_vs.app_role not null,
    is_active     boolean not null default true,
    instructor_id integer references dorritia_vs.instructors (instructor_id),
    driver_id     integer references dorritia_vs.drivers (driver_id)
);

create table dorritia_vs.audit_log (
    log_id     serial primary key,
    table_name varchar(80) not null,
    operation  varchar(10) not null,
    record_id  integer,
    changed_at timestamp not null default now(),
    changed_by varchar(80)
);

-- Writes each change of a table to audit_log. The trigger's argument names the key column.
-- changed_by is filled afterwards by the program for the login signed in to it.
create function dorritia_vs.fn_audit() returns trigger
    language plpgsql
as $$
declare
    changed_row jsonb := to_jsonb(case when tg_op = 'DELETE' then old else new end);
begin
    insert into dorritia_vs.audit_log (table_name, operation, record_id, changed_at)
    values (tg_table_name, tg_op, (changed_row ->> tg_argv[0])::integer, now());
    return null;
end;
$$;

create trigger trg_audit after insert or update or delete on dorritia_vs.driving_schools
    for each row execute function dorritia_vs.fn_audit('school_id');
create trigger trg_audit after insert or update or delete on dorritia_vs.instructors
    for each row execute function dorritia_vs.fn_audit('instructor_id');
create trigger trg_audit after insert or update or delete on dorritia_vs.drivers
    for each row execute function dorritia_vs.fn_audit('driver_id');
create trigger trg_audit after insert or update or delete on dorritia_vs.exam_routes
    for each row execute function dorritia_vs.fn_audit('route_id');
create trigger trg_audit after insert or update or delete on dorritia_vs.traffic_inspectors
    for each row execute function dorritia_vs.fn_audit('inspector_id');
create trigger trg_audit after insert or update or delete on dorritia_vs.traffic_officers
    for each row execute function dorritia_vs.fn_audit('officer_id');
create trigger trg_audit after insert or update or delete on dorritia_vs.exams
    for each row execute function dorritia_vs.fn_audit('exam_id');
create trigger trg_audit after insert or update or delete on dorritia_vs.licenses
    for each row execute function dorritia_vs.fn_audit('license_id');
create trigger trg_audit after insert or update or delete on dorritia_vs.app_users
    for each row execute function dorritia_vs.fn_audit('user_id');

-- Exam search: each exam with the driver's attempt number and age on the exam day.
create view dorritia_vs.v_exam_search as
select e.exam_id,
       e.exam_date,
       e.result,
       concat_ws(' ', d.last_name, d.first_name, d.middle_name) as driver_full_name,
       ds.school_name,
       r.route_name,
       concat_ws(' ', ti.last_name, ti.first_name, ti.middle_name) as inspector_full_name,
       count(*) over (
           partition by e.driver_id
           order by e.exam_date, e.exam_id
           rows between unbounded preceding and current row
       )::integer as attempt_number,
       extract(year from age(e.exam_date, d.birth_date))::integer as driver_age
from dorritia_vs.exams e
join dorritia_vs.drivers d on d.driver_id = e.driver_id
join dorritia_vs.driving_schools ds on ds.school_id = d.school_id
join dorritia_vs.exam_routes r on r.route_id = e.route_id
join dorritia_vs.traffic_inspectors ti on ti.inspector_id = e.inspector_id;
