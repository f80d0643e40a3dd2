#!/bin/bash
# Builds everything, then runs the tests against a freshly seeded database and the stand-ins.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Backend.sln
DAL/db/setup.sh
# ClsMaintainLog's D:\Mobile_Api_Error_Log, which MONO_IOMAP maps to D:/Mobile_Api_Error_Log
# under the tests' working folder, is made there afresh, as drive D is on Windows.
rm -rf tests/bin/Debug/net48/D:*
mkdir -p "tests/bin/Debug/net48/D:/Mobile_Api_Error_Log"
mono stubs/StandIns/bin/Debug/net48/StandIns.exe &
trap 'kill $!' EXIT
until (: </dev/tcp/127.0.0.1/9100) 2>/dev/null; do sleep 0.2; done
dotnet test Backend.sln --no-build
