# Stand-in for the game builder that Setup runs from its payload: checks the dump folder and the
# firmware, then writes into ../app a listing of each input file with its size and SHA-256.
# Prints "NN|message" progress from 12 to 97; on a fault "ERROR|text" and exits 1.
import hashlib, os, sys

def fail(text):
    print("ERROR|" + text, flush=True)
    sys.exit(1)

if len(sys.argv) not in (2, 3) or not os.path.isdir(sys.argv[1]):
    fail("Usage: prepare.py DUMP [FIRMWARE]")
dump = sys.argv[1]
print("12|Checking the dump", flush=True)
names = sorted(os.listdir(dump))
disks = [os.path.join(dump, n) for n in names if n.lower().endswith(".chd")]
cards = [os.path.join(dump, n) for n in names if n.lower().endswith((".ps2", ".ic002"))]
if not disks or not cards:
    fail("The dump folder needs a .chd disk and a card file.")
for disk in disks:
    with open(disk, "rb") as f:
        if f.read(8) != b"MComprHD":
            fail(os.path.basename(disk) + " is not a CHD disk image.")
if len(sys.argv) == 3:
    firmware = sys.argv[2]
else:
    found = [os.path.join(d, n) for d in (dump, os.path.join(dump, "bios")) if os.path.isdir(d)
             for n in sorted(os.listdir(d)) if n.lower() in ("r27v1602f.8g", "sys256.zip", "system256.zip")]
    firmware = found[0] if found else ""
if not os.path.isfile(firmware):
    fail("The System 256 BIOS was not found.")
inputs, lines = disks + cards + [firmware], []
for i, path in enumerate(inputs):
    print("%d|Reading %s" % (15 + 80 * i // len(inputs), os.path.basename(path)), flush=True)
    sha = hashlib.sha256()
    with open(path, "rb") as f:
        for block in iter(lambda: f.read(1 << 20), b""):
            sha.update(block)
    lines.append("%s\t%d\t%s\n" % (os.path.basename(path), os.path.getsize(path), sha.hexdigest()))
print("97|Writing the game files", flush=True)
with open(os.path.join("..", "app", "game-files.txt"), "w") as f:
    f.writelines(lines)
