#!/usr/bin/env bash
# Builds everything, starts s3rver from stubs/s3 on 127.0.0.1 with a fresh data folder, runs the
# tests with xvfb-run and Mono (HOME at a temporary folder: Mono's registry follows HOME), stops
# s3rver, and exits with the tests' status.
set -e
cd "$(dirname "$0")"
dotnet build ralvario.slnx
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe)
tmp=$(mktemp -d)
mkdir -p "$tmp/s3" "$tmp/home"
stubs/s3/node_modules/.bin/s3rver -d "$tmp/s3" -a 127.0.0.1 -p 4568 --silent > "$tmp/s3rver.log" 2>&1 &
s3rver=$!
trap 'kill $s3rver; rm -rf "$tmp"' EXIT
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/4568) 2>/dev/null && break; sleep 0.2; done
HOME="$tmp/home" TMPDIR="$tmp" AWS_ENDPOINT_URL_S3=http://127.0.0.1:4568 \
    xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll "$@"
