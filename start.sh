#!/usr/bin/env bash
# Builds everything, starts the stand-ins of stubs/Services (http://localhost:5080), with AutoBackup__StorageProvider=S3
# also the S3 stand-in, and then the server from its output folder; arguments go to the server, e.g. --serverport 5002.
# The stand-ins stop with the server.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build PriraRen.sln -v q -nologo
dotnet stubs/Services/bin/Debug/net10.0/StubServices.dll &
stubs=$!
if [ "${AutoBackup__StorageProvider:-}" = S3 ]; then
    # S3 for auto-backups: moto_server on the port of AutoBackup__S3Endpoint, with the bucket the settings name
    port=${AutoBackup__S3Endpoint##*:}
    moto_server -H 127.0.0.1 -p "${port%%/*}" >/dev/null 2>&1 &
    s3=$!
    until curl -sf -X PUT "${AutoBackup__S3Endpoint%/}/$AutoBackup__S3BucketName" >/dev/null; do sleep 0.5; done
fi
trap 'kill $stubs ${s3:-} 2>/dev/null' EXIT
cd PriraRen.Server/bin/Debug/net10.0
dotnet PriraRen.Server.dll "$@"
