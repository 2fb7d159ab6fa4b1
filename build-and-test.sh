#!/bin/bash
# Builds every part into bin/ and runs the tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
export LANG=en_US.UTF-8 MONO_IOMAP=all
make -s -C stubs/native
dotnet build SecurityShield.slnx -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48*/xunit.console.exe | head -1)
# the tests get a home (and so a registry) of their own, so that they neither see nor change the user's
export HOME="$PWD/bin/test-home"
rm -rf "$HOME" && mkdir -p "$HOME"
status=0
xvfb-run -a mono "$runner" bin/Tests.dll -noshadow -parallel none -xml bin/test-results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse('bin/test-results.xml').getroot().find('assembly')
print('%s passed, %s failed' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors'))))
PY
exit $status
