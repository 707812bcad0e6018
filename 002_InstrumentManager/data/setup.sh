#!/usr/bin/env bash
# Makes InstrumentManager's app-data folder from the repo: both databases from the shipped SQL (sqlite3 CLI),
# the customer strings and About picture, the theme, the firmware folders (the service mode's
# <customer>/Firmware too), the manuals folder with a blank placeholder manual (also as the service mode's manual) and the built rules library.
# Folder and file names are the decimal texts of the program's hidden names (Constants.Paths). Existing
# databases are kept. The licence file the start checks for is not made.
# usage: 002_InstrumentManager/data/setup.sh [BASE]   (BASE: <CommonApplicationData>/-1773398145)
set -euo pipefail
data=$(cd "$(dirname "$0")" && pwd)
repo=$(dirname "$(dirname "$data")")
base=${1:-/usr/share/-1773398145}
mkdir -p "$base/-220409619" "$base/-254799752" "$base/902947917" "$base/-1736728801/-353483909" "$base/890109749" "$base/Firmware"
[ -e "$base/-220409619/-1569194802" ] || sqlite3 "$base/-220409619/-1569194802" < "$data/instruments.sql"
[ -e "$base/-220409619/1191867204" ] || sqlite3 "$base/-220409619/1191867204" < "$data/profiles.sql"
cp "$data/custom/custom-conf.json" "$data/custom/About.png" "$base/-254799752/"
cp "$data/themes/Default.xaml" "$base/902947917/"
cp "$data/docs/Mini_Manual.pdf" "$base/890109749/"
cp "$data/docs/Mini_Manual.pdf" "$base/890109749/Anlagenwartung3_170410.pdf"
dotnet build "$repo/003_DradeRen/DradeRen.csproj" -c Release -v q --nologo >/dev/null
cp "$repo/003_DradeRen/bin/Release/netstandard2.0/DradeRen.dll" "$base/DradeRen.dll"
