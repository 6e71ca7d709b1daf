#!/usr/bin/env bash
# Starts and stops what the site runs on here: PostgreSQL, the SQL Server stand-in, slapd,
# fastcgi-mono-server4 and nginx. Sourced by start.sh, stop.sh and test.sh.
# SPM_DATA (default .data/ in the checkout) holds the databases, logs and generated configs.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
SITE=$ROOT/ACEEngineering
DATA=${SPM_DATA:-$ROOT/.data}
PGBIN=/usr/lib/postgresql/15/bin
PGPORT=5433
PGSOCK=${SPM_PGSOCK:-/tmp}
export MONO_IOMAP=all
export MONO_EVENTLOG_TYPE=local:$DATA/eventlog

build() {
  dotnet build "$ROOT/SPM.sln" -nologo -v q
  dotnet build "$ROOT/stubs/SqlServer" -c Release -nologo -v q
}

wait_port() { # port name
  for _ in $(seq 1 100); do (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done
  echo "$2 did not start on port $1 (see $DATA/logs)" >&2; return 1
}

start_pg() {
  mkdir -p "$DATA/logs" "$DATA/eventlog"
  chown postgres "$DATA" "$DATA/logs"
  if [ ! -f "$DATA/pg/PG_VERSION" ]; then
    runuser -u postgres -- "$PGBIN/initdb" -D "$DATA/pg" -U postgres --auth-local=trust --auth-host=scram-sha-256 >/dev/null
  fi
  runuser -u postgres -- "$PGBIN/pg_ctl" -D "$DATA/pg" -o "-p $PGPORT -k $PGSOCK -c listen_addresses=127.0.0.1" -l "$DATA/logs/postgresql.log" -w start >/dev/null
  psql_admin -c "DO \$\$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname='spm') THEN CREATE ROLE spm LOGIN PASSWORD 'spm'; END IF; END\$\$;" >/dev/null
  load_db SPM "$SITE/Database/SPM.sql"
  load_db Portal "$ROOT"/Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Data/Database/Portal.sql
}

psql_admin() { psql -h $PGSOCK -p $PGPORT -U postgres -X -q -v ON_ERROR_STOP=1 "$@"; }

load_db() { # name files... : creates and loads a database the first time only
  local db=$1; shift
  if [ -z "$(psql_admin -tAc "SELECT 1 FROM pg_database WHERE datname='$db'")" ]; then
    psql_admin -c "CREATE DATABASE \"$db\" OWNER spm" >/dev/null
    for f in "$@"; do
      [ -f "$f" ] && PGPASSWORD=spm psql -h 127.0.0.1 -p $PGPORT -U spm -d "$db" -X -q -v ON_ERROR_STOP=1 -f "$f" >/dev/null
    done
  fi
}

start_bg() { # name command... : runs a program in the background, its pid in $DATA/name.pid
  local name=$1; shift
  nohup "$@" > "$DATA/logs/$name.log" 2>&1 &
  echo $! > "$DATA/$name.pid"
}

start_sqlserver() {
  start_bg sqlserver dotnet "$ROOT/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" --port 1433 --pg "Host=127.0.0.1;Port=$PGPORT"
  wait_port 1433 "The SQL Server stand-in"
}

start_slapd() { # the directory (stubs/ldap), loaded with its people the first time
  mkdir -p "$DATA/ldap" "$DATA/logs"
  sed -e "s|@DATA@|$DATA|g" -e "s|@LDAP@|$ROOT/stubs/ldap|g" "$ROOT/stubs/ldap/slapd.conf" > "$DATA/ldap/slapd.conf"
  [ -f "$DATA/ldap/data.mdb" ] || slapadd -q -f "$DATA/ldap/slapd.conf" -l "$ROOT/stubs/ldap/people.ldif"
  start_bg slapd /usr/sbin/slapd -d stats -h ldap://127.0.0.1:389/ -f "$DATA/ldap/slapd.conf"
  wait_port 389 slapd
}

start_web() {
  start_bg fastcgi fastcgi-mono-server4 --applications=/SPM:"$SITE" --socket=tcp:127.0.0.1:9000 --printlog
  mkdir -p "$DATA/nginx"
  sed -e "s|@DATA@|$DATA|g" -e "s|@SITE@|$SITE|g" "$ROOT/scripts/nginx.conf" > "$DATA/nginx/nginx.conf"
  nginx -c "$DATA/nginx/nginx.conf"
  wait_port 9000 fastcgi-mono-server4 && wait_port 8080 nginx
}

start_all() {
  if (echo > /dev/tcp/127.0.0.1/8080) 2>/dev/null; then echo "Port 8080 is taken: stop the running site first (scripts/stop.sh)." >&2; return 1; fi
  start_pg && start_sqlserver && start_slapd && start_web
}

stop_all() {
  [ -f "$DATA/nginx/nginx.pid" ] && nginx -c "$DATA/nginx/nginx.conf" -s stop 2>/dev/null
  for _ in $(seq 1 50); do [ -f "$DATA/nginx/nginx.pid" ] || break; sleep 0.2; done
  for name in fastcgi sqlserver slapd; do
    [ -f "$DATA/$name.pid" ] && { kill "$(cat "$DATA/$name.pid")" 2>/dev/null; rm -f "$DATA/$name.pid"; }
  done
  [ -f "$DATA/pg/postmaster.pid" ] && runuser -u postgres -- "$PGBIN/pg_ctl" -D "$DATA/pg" -m fast -w stop >/dev/null
  return 0
}
