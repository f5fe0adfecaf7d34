#!/bin/sh
# Starts the indexer (020) as the desktop program would, for the sample user u1, in a fresh HOME that holds the host
# stand-in's files: the last user, two resources, and an offered update of one of them. Build the solution first.
set -e
cd "$(dirname "$0")/.."
export HOME="$(mktemp -d)"
users="$HOME/.local/share/Lorvinix4/Users"
mkdir -p "$users/u1/Resources" "$HOME/offers"
echo u1 > "$users/LastUser.txt"
printf '1\nIn the beginning\n' > "$users/u1/Resources/ESV.txt"
printf '3\nAnd God said\n' > "$users/u1/Resources/NIV.txt"
printf '2\nIn the beginning was the Word\n' > "$HOME/offers/ESV.txt"
echo "ResourceExisting|ESV|2|Queued|$HOME/offers/ESV.txt" > "$users/u1/Updates.txt"
# logging on (HKCU\SOFTWARE\Garderel\Logging\Enabled = 1, in Mono's registry under $HOME)
csharp -e 'Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Garderel\Logging").SetValue("Enabled", 1);'
xvfb-run -a mono 020_BRIVIVEXIndexer/bin/Debug/net48/BRIVIVEX.Indexer.exe /user:u1 /lang:en-US "$@"
echo "exit code $?; the offers and the library index now:"
cat "$users/u1/Updates.txt" "$users/u1/Index/Library.txt"
