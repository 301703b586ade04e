#!/usr/bin/env bash
# The test command: every test but those that load a Unity scene asset (listed in tests/scene-tests.txt; see README).
cd "$(dirname "$0")/.."
filter=$(grep -v '^#' tests/scene-tests.txt | sed 's/^/FullyQualifiedName!~/' | paste -sd'&')
exec dotnet test tests/KR2.Tests.csproj "$@" ${filter:+--filter "$filter"}
