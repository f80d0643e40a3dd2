#!/bin/bash
# Builds, creates the database afresh, and starts the stand-ins and the web application
# (fastcgi-mono-server4 behind nginx) on http://127.0.0.1:8080/. Ctrl-C stops all it started.
set -e
cd "$(dirname "$0")"
dotnet build Backend.sln
DAL/db/setup.sh
# The host works in run/: ImagePath's photos go there, and ClsMaintainLog's D:\Mobile_Api_Error_Log,
# which MONO_IOMAP maps to D:/Mobile_Api_Error_Log, is made there as drive D is on Windows.
mkdir -p "run/D:/Mobile_Api_Error_Log"
export MONO_IOMAP=all
trap 'kill $(jobs -p) 2>/dev/null' EXIT INT TERM
mono stubs/StandIns/bin/Debug/net48/StandIns.exe &
(cd run && exec fastcgi-mono-server4 /applications=/:"$PWD/../MobileAPITms/" /socket=tcp:127.0.0.1:9001) &
nginx -p "$PWD/" -c host/nginx.conf &
echo "Listening on http://127.0.0.1:8080/api/mobileAppReqResAPI/ (logs and photos in run/); Ctrl-C stops it."
wait
