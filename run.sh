#!/usr/bin/env bash
# Starts the game: builds the solution quietly, starts the server stand-in (stubs/Server) in the
# background on SERVER_PORT (default 5080) unless one already answers there (a second client
# reuses it), points the game's web requests at it (http_proxy), runs the host with this script's
# standard input, and stops the server it started when the host ends. Arguments go to the host.
# The server's output goes to ${TMPDIR:-/tmp}/server-standin-PORT.log.
set -uo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
PORT="${SERVER_PORT:-5080}"
LOG="${TMPDIR:-/tmp}/server-standin-$PORT.log"

# True when something on the port answers the reachability probe.
answers() {
	if command -v curl >/dev/null 2>&1; then
		curl -s -o /dev/null --max-time 2 -H 'Host: google.com' "http://127.0.0.1:$PORT/"
	else
		(exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null
	fi
}

# The built assembly of a project (honours BUILD_ROOT, see Directory.Build.props).
target_path() {
	dotnet msbuild "$1" -nologo -getProperty:TargetPath
}

if ! dotnet build "$ROOT/Game.slnx" -nologo -v q -clp:ErrorsOnly >&2; then
	echo "run.sh: the build failed" >&2
	exit 1
fi
HOST_DLL="$(target_path "$ROOT/host/Host.csproj")"
SERVER_DLL="$(target_path "$ROOT/stubs/Server/Server.csproj")"

SERVER_PID=""
stop_server() {
	if [ -n "$SERVER_PID" ]; then
		kill "$SERVER_PID" 2>/dev/null
		wait "$SERVER_PID" 2>/dev/null
		SERVER_PID=""
	fi
}
trap stop_server EXIT
trap 'exit 130' INT TERM

if answers; then
	echo "run.sh: using the server already answering on port $PORT" >&2
else
	if [ -z "${MAP_FILE:-}" ] && [ -f "$ROOT/host/map.json" ]; then
		export MAP_FILE="$ROOT/host/map.json"
	fi
	SERVER_PORT="$PORT" dotnet "$SERVER_DLL" >"$LOG" 2>&1 </dev/null &
	SERVER_PID=$!
	for _ in $(seq 1 150); do
		answers && break
		if ! kill -0 "$SERVER_PID" 2>/dev/null; then
			echo "run.sh: the server stand-in did not start (see $LOG)" >&2
			SERVER_PID=""
			exit 1
		fi
		sleep 0.2
	done
	if ! answers; then
		echo "run.sh: the server stand-in does not answer on port $PORT (see $LOG)" >&2
		exit 1
	fi
fi

export http_proxy="http://127.0.0.1:$PORT"
dotnet "$HOST_DLL" "$@"
