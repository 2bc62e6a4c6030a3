#!/usr/bin/env bash
# Starts s3rver from stubs/s3 on 127.0.0.1 (unless it runs already) and the example host, which
# plays Outlook for the add-in, pointed at it.
set -e
cd "$(dirname "$0")"
if ! (echo > /dev/tcp/127.0.0.1/4568) 2>/dev/null; then
    data=$(mktemp -d)
    stubs/s3/node_modules/.bin/s3rver -d "$data" -a 127.0.0.1 -p 4568 --silent > "$data.log" 2>&1 &
    trap "kill $!" EXIT
    for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/4568) 2>/dev/null && break; sleep 0.2; done
fi
dotnet build --nologo -v q example/example.csproj > /dev/null
run=mono
[ -n "$DISPLAY" ] || run="xvfb-run -a mono"
AWS_ENDPOINT_URL_S3=http://127.0.0.1:4568 $run example/bin/Debug/net48/example.exe
