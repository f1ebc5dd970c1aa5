# Turns aapt's R.java into Resource.designer.cs (class JalvaLix.Droid.Resource, Xamarin's names).
# Usage: python3 make_resource.py R.java Resources/ Resource.designer.cs
import os, re, sys

java, resdir, out = sys.argv[1:4]
kinds = {'id': 'Id', 'layout': 'Layout', 'string': 'String', 'color': 'Color', 'drawable': 'Drawable', 'style': 'Style',
	'menu': 'Menu', 'dimen': 'Dimension', 'anim': 'Animation', 'attr': 'Attribute', 'styleable': 'Styleable',
	'integer': 'Integer', 'bool': 'Boolean', 'xml': 'Xml', 'array': 'Array', 'raw': 'Raw'}
# aapt sees lower-cased file names; file-based names get their original case back
original = {}
for folder in os.listdir(resdir):
	for f in os.listdir(os.path.join(resdir, folder)):
		name = f.split('.')[0]
		original[(folder.split('-')[0], name.lower())] = name

lines = ['namespace JalvaLix.Droid', '{', '\tpublic partial class Resource', '\t{']
src = open(java).read()
for kind, body in re.findall(r'public static final class (\w+) \{(.*?)\n    \}', src, re.S):
	lines += ['\t\tpublic partial class %s' % kinds[kind], '\t\t{']
	for name, array in re.findall(r'public static final int\[\] (\w+) = \{([^}]*)\};', body):
		values = ', '.join(v.strip() for v in array.split(',') if v.strip())
		lines.append('\t\t\tpublic static int[] %s = new int[] { %s };' % (name, values))
	for name, value in re.findall(r'public static final int (\w+)\s*=\s*(\w+);', body):
		lines.append('\t\t\tpublic const int %s = %s;' % (original.get((kind, name), name), value))
	lines += ['\t\t}']
lines += ['\t}', '}', '']
open(out, 'w').write('\n'.join(lines))
