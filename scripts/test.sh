#!/usr/bin/env bash
# Builds everything, starts the site on fresh databases, runs every test and stops it again.
set -e
export SPM_DATA=${SPM_TEST_DATA:-/tmp/spm-test}
. "$(dirname "$0")/services.sh"
stop_all
rm -rf "$DATA"
build
trap stop_all EXIT
start_all
dotnet test "$ROOT/tests/SPM.Tests" -nologo
