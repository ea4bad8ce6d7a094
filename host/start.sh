#!/usr/bin/env bash
# The start: builds, starts the game server's stand-in on 127.0.0.1 and the client's host against it.
# Typed commands (wait, call, type, background, foreground, screen, quit) go to the host on standard input; the server's log goes to stderr.
set -euo pipefail
cd "$(dirname "$0")/.."
port="${GAME_SERVER_PORT:-8765}"
dotnet build Game.sln -nologo -v q >&2
log="$(mktemp)"
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$port" "$@" > >(tee "$log" >&2) &
server=$!
trap 'kill $server 2>/dev/null || true; rm -f "$log"' EXIT
# No connection before the server says that it listens (one that comes while it starts can kill it). A server that
# stops at once found the port taken: the client goes to the server that already runs there, if one answers.
until grep -q "listening on" "$log"; do
    if ! kill -0 $server 2>/dev/null; then
        (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
        exit 1
    fi
    sleep 0.2
done
export GAME_CONFIG_URL="${GAME_CONFIG_URL:-http://127.0.0.1:$port/1/3/appConfig.json}"
dotnet host/bin/Debug/net10.0/Host.dll
