#!/usr/bin/env bash
# Stops what scripts/start.sh started.
. "$(dirname "$0")/services.sh"
stop_all
