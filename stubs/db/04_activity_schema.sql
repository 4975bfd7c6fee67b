-- Host table for wvActivity: each user's authority level in a host module (AccessControl.ModuleAccess).
create table UserModuleAccess (
    UserId varchar(10) not null,
    Module varchar(30) not null,
    AccessLevel int not null default 0,
    primary key (UserId, Module)
);
