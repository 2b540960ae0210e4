#!/usr/bin/env bash
# Builds the library and runs all its tests under Mono (Windows Forms tests under Xvfb), with PostgreSQL
# and the SQL Server stand-in (stubs/SqlServer) on this machine for DBHelper's tests.
set -eu
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
command -v pg_ctlcluster >/dev/null || need="$need postgresql postgresql-contrib"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi

read -r pgver pgcluster pgport pgstatus < <(pg_lsclusters -h | awk '{print $1, $2, $3, $4; exit}')
# A cluster that is down holds no socket lock; one left behind by a killed server would stop the start.
[ "$pgstatus" = online ] || { rm -f "/var/run/postgresql/.s.PGSQL.$pgport.lock"; pg_ctlcluster "$pgver" "$pgcluster" start; }
su postgres -c "psql -qtc \"SELECT 1 FROM pg_roles WHERE rolname = '$(whoami)'\" | grep -q 1 || createuser -s $(whoami)"
dropdb --if-exists commonutil_test
createdb commonutil_test

dotnet build stubs/SqlServer -v q -nologo
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "Host=/var/run/postgresql;Database=commonutil_test" > stubs/SqlServer/stand-in.log 2>&1 &
standin=$!
stop() {
  kill $standin 2>/dev/null || true
  [ "$pgstatus" = online ] || pg_ctlcluster "$pgver" "$pgcluster" stop
}
trap stop EXIT
until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do sleep 0.5; done

xvfb-run -a dotnet test tests/CommonUtil.Tests "$@"
