#!/usr/bin/env bash
# Builds and starts the whole site here; data stays in SPM_DATA (default .data/) between starts.
set -e
. "$(dirname "$0")/services.sh"
build
stop_all
start_all
echo "SPM is running at http://127.0.0.1:8080/SPM/ - sign in as localhost\\<alias> (any password), e.g. localhost\\admin."
echo "Stop it with scripts/stop.sh."
