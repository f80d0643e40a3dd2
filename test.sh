#!/bin/bash
# Builds everything and runs the tests against a freshly seeded database.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
001_DAL/db/setup.sh
dotnet test Backend.sln
