#!/usr/bin/env bash
# Builds the solution and runs all tests. Starts the machine's PostgreSQL (installing it when missing)
# and makes sure the role the tests use exists; installs moto_server (S3 stand-in) when missing.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
# The S3 stand-in the backup tests start (this machine image carries it, under pyenv)
[ -d "$HOME/.pyenv/shims" ] && export PATH="$HOME/.pyenv/shims:$PATH"
command -v moto_server >/dev/null || pip install -q 'moto[server]'
read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$version" "$cluster" start 2>/dev/null || true
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='priraren'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"CREATE ROLE priraren LOGIN SUPERUSER PASSWORD 'priraren'\""
dotnet test PriraRen.sln
