#!/usr/bin/env python3
# Recomputes a project's NotYetCompiling list by a fixpoint: build, hold out the files that fail, repeat.
# Usage, from the root, in dependency order: python3 .ci/not_yet_compiling.py 010_Cal/Cal.csproj [--keep]
import re, subprocess, sys, os
proj = os.path.abspath(sys.argv[1]); pdir = os.path.dirname(proj)
keep_existing = '--keep' in sys.argv
START, END = '  <ItemGroup Label="NotYetCompiling">', '  </ItemGroup><!--NotYetCompiling-->'
def read():
    t = open(proj).read()
    m = re.search(re.escape(START) + r'(.*?)' + re.escape(END) + r'\n', t, re.S)
    items = set()
    if m:
        for kind, f in re.findall(r'<(Compile|Page) Remove="([^"]+)"', m.group(1)): items.add(f)
        t = t[:m.start()] + t[m.end():]
    return t, items
def write(base, items):
    if items:
        lines = [START]
        for f in sorted(items):
            kind = 'Page' if f.endswith('.xaml') else 'Compile'
            lines.append(f'    <{kind} Remove="{f}" />')
        lines.append(END)
        base = base.replace('</Project>', '\n'.join(lines) + '\n</Project>')
    open(proj, 'w').write(base)
base, items = read()
if not keep_existing: items = set()
for it in range(60):
    write(base, items)
    r = subprocess.run(['dotnet', 'build', proj, '-nologo', '-v:q', '-clp:NoSummary', '-p:BuildProjectReferences=true'], capture_output=True, text=True)
    errs = [l for l in r.stdout.splitlines() if ': error ' in l]
    if r.returncode == 0 and not errs: print('clean after', it, 'rounds;', len(items), 'removed'); break
    new = set()
    for l in errs:
        m = re.match(r'\s*(.+?)\((\d+),\d+\): error', l)
        if not m: continue
        f = os.path.abspath(m.group(1))
        if not f.startswith(pdir + '/'): continue
        rel = os.path.relpath(f, pdir)
        if rel.startswith('obj/'):
            # generated from xaml: find xaml name
            g = os.path.basename(rel).replace('.g.cs', '').replace('.g.i.cs','')
            for root, _, fs in os.walk(os.path.join(pdir, 'src')):
                for x in fs:
                    if x == g + '.xaml': rel = os.path.relpath(os.path.join(root, x), pdir)
        if rel.endswith('.xaml.cs') and os.path.exists(os.path.join(pdir, rel[:-3])): new.add(rel[:-3])
        if rel.endswith('.xaml') and os.path.exists(os.path.join(pdir, rel + '.cs')): new.add(rel + '.cs')
        new.add(rel)
    # xaml errors
    for l in errs:
        m = re.match(r'\s*(.+?\.xaml)\(\d+,\d+\): error', l)
        if m:
            rel = os.path.relpath(os.path.abspath(m.group(1)), pdir); new.add(rel)
            if os.path.exists(os.path.join(pdir, rel + '.cs')): new.add(rel + '.cs')
    new -= items
    if not new:
        print('errors outside project or unparsed:'); print('\n'.join(errs[:30])); print(r.stdout[-3000:]); break
    print('round', it, 'removing', len(new), file=sys.stderr)
    items |= new
