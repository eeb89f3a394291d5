#!/bin/bash
# Makes <Form>.resources for a form whose designer code reads pictures from its resources:
# each name gets a blank picture (an Icon for names ending in "Icon", a 16x16 Bitmap otherwise).
# Usage: src/Resources/make-resources.sh <Form> <name>...   (needs mono's mcs; run from anywhere)
set -eu
HERE="$(cd "$(dirname "$0")" && pwd)"
form="$1"; shift
tmp="$(mktemp -d)"
cat > "$tmp/gen.cs" <<'CS'
using System.Drawing;
using System.Resources;
class Gen
{
	static void Main(string[] args)
	{
		Icon icon = new Icon(args[0]);
		using (ResourceWriter writer = new ResourceWriter(args[1]))
			for (int i = 2; i < args.Length; i++)
				writer.AddResource(args[i], args[i].EndsWith("Icon") ? (object)icon : new Bitmap(16, 16));
	}
}
CS
mcs -r:System.Drawing "$tmp/gen.cs" -out:"$tmp/gen.exe" >/dev/null
mono "$tmp/gen.exe" "$HERE/Blank.ico" "$HERE/$form.resources" "$@"
rm -rf "$tmp"
