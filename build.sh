#!/bin/bash
# Builds FileCopier, its stand-ins and its tests into bin/, then runs the tests.
# The tests start FileCopier's window: run under a display (xvfb-run -a ./build.sh).
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -Wall -o bin/libshell32.so stubs/shell32.c
gcc -shared -fPIC -Wall -o bin/libole32.so stubs/ole32.c
xbuild /nologo /verbosity:quiet tests/FileCopier.Tests.csproj
cd bin
LD_LIBRARY_PATH="$PWD" nunit-console -nologo -noshadow FileCopier.Tests.dll
