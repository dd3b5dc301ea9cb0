#!/usr/bin/env bash
# Builds everything, then runs the tests inside a private network namespace, so that multicast
# and every socket of the tests stay on this machine.
set -e
cd "$(dirname "$0")/.."
dotnet build BriroVio.sln -nologo -v q
unshare -n sh -c 'ip link set lo up; ip link set lo multicast on; ip route add 224.0.0.0/4 dev lo;
  dotnet test tests/BriroVio.Tests/BriroVio.Tests.csproj --no-build -nologo --logger "console;verbosity=normal"'
