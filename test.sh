#!/usr/bin/env bash
# Builds everything and runs all tests under Xvfb; the NUnit result is Fenlefen.Tests/bin/Debug/TestResult.xml.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Fenlefen.sln
cd Fenlefen.Tests/bin/Debug
# Mono's file dialogs reopen the last folder kept under $HOME/.mono and stop at a message box when it is gone; the tests get a home of their own.
HOME="$(mktemp -d)"
trap 'rm -rf "$HOME"' EXIT
xvfb-run -a -s "-screen 0 1280x1024x24" nunit-console Fenlefen.Tests.dll -nologo -xml=TestResult.xml
