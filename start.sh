#!/usr/bin/env bash
# Starts the AI conversation service stand-in on a loopback port, then runs the example with
# AI_CONVERSATION_URL pointing at it. The service stops when the example ends.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build example/Example.csproj -nologo -v q >&2
dotnet build stubs/AIConversationService/AIConversationService.csproj -nologo -v q >&2
port="${AI_SERVICE_PORT:-18734}"
dotnet stubs/AIConversationService/bin/Debug/net10.0/AIConversationService.dll 127.0.0.1 "$port" &
service=$!
trap 'kill "$service" 2>/dev/null; wait "$service" 2>/dev/null || true' EXIT
for _ in $(seq 100); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done
AI_CONVERSATION_URL="${AI_CONVERSATION_URL:-http://127.0.0.1:$port/}" dotnet example/bin/Debug/net10.0/Example.dll
