#!/bin/sh
# Makes Resource.designer.cs (zallaLia.Mobile.Android.Resource with const int ids) from Resources/ with Debian's aapt.
# Usage: resource.sh <Resources folder> <work folder> <output .cs>
set -e
res=$1; work=$2; out=$3
framework=${ANDROID_FRAMEWORK_RES:-/usr/share/android-framework-res/framework-res.apk}
command -v aapt >/dev/null || { echo "error: aapt not found; run build/install-aapt.sh (apt-get install -y aapt android-framework-res)" >&2; exit 1; }
rm -rf "$work"; mkdir -p "$work/res" "$work/gen"
# aapt wants lower-case file names (and references to them); the C# names keep each file's own case, as in Xamarin.
(cd "$res" && find . -mindepth 2 -type f) | while read -r f; do
  dir=$(dirname "$f"); name=$(basename "$f"); base=${name%.*}; lower=$(echo "$name" | tr A-Z a-z)
  mkdir -p "$work/res/$dir"
  case "$name" in
    *.xml) sed -E 's#@(layout|menu|drawable|xml)/([A-Za-z0-9_]+)#@\1/\L\2#g' "$res/$f" > "$work/res/$dir/$lower" ;;
    *) cp "$res/$f" "$work/res/$dir/$lower" ;;
  esac
  echo "${dir#./} $(echo "$base" | tr A-Z a-z) $base" | sed 's/^\([a-z]*\)[^ ]* /\1 /'
done > "$work/names"
aapt package -f -m -M "$res/AndroidManifest.xml" -S "$work/res" -I "$framework" -J "$work/gen"
find "$work/gen" -name R.java -exec awk '
  NR == FNR { name[$1 " " $2] = $3; next }
  /^package / { print "namespace " substr($2, 1, length($2) - 1) "\n{"; next }
  /public final class R / { print "    public partial class Resource\n    {"; next }
  /public static final class / {
    type = $5; split("attr Attribute dimen Dimension anim Animation bool Boolean", m, " ")
    cls = toupper(substr(type, 1, 1)) substr(type, 2)
    for (i = 1; i < 8; i += 2) if (m[i] == type) cls = m[i + 1]
    print "        public partial class " cls "\n        {"; next }
  /public static final int [A-Za-z_]/ {
    split($5, kv, "="); key = type " " kv[1]
    print "            public const int " (key in name ? name[key] : kv[1]) " = " kv[2]; next }
  /^    }/ { print "        }"; next }
  /^}/ { print "    }\n}" }
' "$work/names" {} \; > "$out"
