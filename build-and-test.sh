#!/bin/bash
# Builds every part into bin/ and runs the tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
export LANG=en_US.UTF-8 MONO_IOMAP=all
make -s -C stubs/native
dotnet build SecurityShield.slnx -nologo -v q
# the tests get a registry of their own, so that they neither see nor change the user's
export MONO_REGISTRY_PATH="$PWD/bin/test-registry"
rm -rf "$MONO_REGISTRY_PATH"
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48*/xunit.console.exe | head -1)
status=0
xvfb-run -a mono "$runner" bin/Tests.dll -noshadow -parallel none -xml bin/test-results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse('bin/test-results.xml').getroot().find('assembly')
print('%s passed, %s failed' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors'))))
PY
exit $status
