#!/usr/bin/env bash
# Build and test, as root: brings the lab up, builds, runs the tests inside the lab's client
# namespace, and brings the lab down whatever happened. Exits with the tests' status.
set -u
cd "$(dirname "$0")/.."
trap 'bash tests/lab.sh down' EXIT
bash tests/lab.sh up || exit 1
dotnet build tests/SatinFtpPut.Tests || exit 1
ip netns exec satin-client dotnet test tests/SatinFtpPut.Tests --no-build
