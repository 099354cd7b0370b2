#!/usr/bin/env bash
# 替身（stand-in）启动脚本：在回环地址上启动 VOD/DAC 服务器替身，再以 http_proxy 指向它启动插件宿主替身。
# 用法：bash stubs/run.sh [--oob] [--width W] [--height H]   （之后在宿主里逐行键入命令）
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build VodClient.slnx -v q -nologo -clp:ErrorsOnly >&2
port="${VOD_PORT:-8750}"
dotnet stubs/VodServer/bin/Debug/net10.0/VodServer.dll "$port" >"${TMPDIR:-/tmp}/vodserver.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 50); do grep -q "listening" "${TMPDIR:-/tmp}/vodserver.log" 2>/dev/null && break; sleep 0.1; done
http_proxy="http://127.0.0.1:$port" dotnet stubs/Host/bin/Debug/net10.0/Host.dll "$@"
