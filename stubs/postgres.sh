#!/usr/bin/env bash
# Stand-in for SQL Server's host: a throwaway PostgreSQL cluster on 127.0.0.1 for the SqlClient
# stand-in. `start` installs Debian's postgresql where missing, starts a new cluster as user
# postgres with a database "buckets" and prints its connection string; `stop` ends it.
set -euo pipefail
dir=${BUCKETS_PG_DIR:-/tmp/buckets-pg}
port=${BUCKETS_PG_PORT:-54329}
bin() { ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1; }
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
case "${1:-}" in
start)
  if [ -z "$(bin)" ]; then
    { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql; } >&2
  fi
  pg=$(bin)
  [ -f "$dir/data/postmaster.pid" ] && as_postgres "$pg/pg_ctl" -D "$dir/data" -m fast stop >&2 || true
  rm -rf "$dir" && mkdir -p "$dir"
  [ "$(id -u)" = 0 ] && chown postgres "$dir"
  as_postgres "$pg/initdb" -D "$dir/data" -U postgres --auth=trust -E UTF8 >&2
  as_postgres "$pg/pg_ctl" -D "$dir/data" -l "$dir/log" -w \
    -o "-c listen_addresses=127.0.0.1 -p $port -k $dir" start >&2
  as_postgres "$pg/createdb" -h 127.0.0.1 -p "$port" -U postgres buckets
  echo "Host=127.0.0.1;Port=$port;Username=postgres;Database=buckets"
  ;;
stop)
  as_postgres "$(bin)/pg_ctl" -D "$dir/data" -m fast stop >&2
  ;;
*)
  echo "usage: $0 start|stop" >&2
  exit 2
  ;;
esac
