#!/usr/bin/env bash
# Stand-in for the installer: builds the runner into DIR, the stand-in launcher into
# DIR/bin/launcher.exe, the user32/kernel32 stand-ins beside the runner, and registers DIR as
# installed for the current user, with the launcher's URL scheme.
set -e
[ -n "$1" ] || { echo "usage: $0 DIR" >&2; exit 2; }
here=$(cd "$(dirname "$0")" && pwd)
dir=$(realpath -m "$1")
build=$(mktemp -d)
dotnet build "$here/../src" -nologo -v q -o "$dir"
dotnet build "$here/Launcher" -nologo -v q -o "$build"
(cd "$build" && mkbundle --simple -o launcher.bundle launcher.exe --deps -L /usr/lib/mono/4.5 \
	--machine-config /etc/mono/4.5/machine.config --config /etc/mono/config >/dev/null)
mkdir -p "$dir/bin"
mv "$build/launcher.bundle" "$dir/bin/launcher.exe"
rm -rf "$build"
gcc -shared -fPIC -o "$dir/libuser32.so" "$here/user32.c" -lX11 -lXRes
cp "$dir/libuser32.so" "$dir/libkernel32.so"
echo '<configuration><dllmap dll="kernel32.dll" target="libkernel32.so" /></configuration>' \
	> "$dir/Lansato.Launcher.Shared.dll.config"
csharp -e 'var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\4game2.0");
key.SetValue("InstallLocation", "'"$dir"'");
key.Close();
key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\forgame");
key.SetValue("URL Protocol", "");
key.Close();'
