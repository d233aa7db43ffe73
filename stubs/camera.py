#!/usr/bin/env python3
"""Stand-in for the camera (a device) that Camera Updater updates.

It sits on the far end of a pseudo-terminal, linked at PORT_LINK, and plays the camera's U-Boot
and Linux consoles from what it receives. It powers on each time the program opens the port,
serves tftp from the files in TFTP_ROOT (no traffic leaves this machine), and keeps its files
and its log, camera.log, in the folder SCRATCH.

Usage: camera.py PORT_LINK TFTP_ROOT SCRATCH
"""
import hashlib
import ipaddress
import os
import posixpath
import pty
import re
import select
import shlex
import shutil
import sys
import tarfile
import time
import tty

LOAD_ADDRESS = 0x200000
UBOOT_PROMPT = "zynq-zx3-starter> "
NAND_PARTITIONS = {"nand-linux": (0x200000, 0x1000000), "nand-device-tree": (0x1200000, 0x100000)}
BANNER = ("\r\n\r\nU-Boot 2016.07 (zx3-starter)\r\n\r\nModel: Zynq ZX3 Starter Board\r\n"
          "DRAM:  ECC disabled 1 GiB\r\nSF: Detected W25Q128 with page size 256 Bytes, erase size 4 KiB, total 16 MiB\r\n"
          "NAND:  512 MiB\r\nNet:   ZYNQ GEM: e000b000, phyaddr 3\r\nAutobooting in 5 seconds\r\n")


def reachable(address, netmask, peer):
    try:
        return ipaddress.ip_address(peer) in ipaddress.ip_network(address + "/" + netmask, strict=False)
    except ValueError:
        return False


def version(data):
    return hashlib.sha1(data).hexdigest()[:8]


class Camera:
    def __init__(self, tftp_root, scratch):
        self.tftp_root = os.path.abspath(tftp_root)
        self.fs = os.path.join(scratch, "fs")
        for folder in ("root", "tmp", "etc/network", "mnt/net"):
            os.makedirs(os.path.join(self.fs, folder), exist_ok=True)
        self.log_file = open(os.path.join(scratch, "camera.log"), "a")
        self.memory = bytearray(0x600000)
        self.loaded = None
        self.flashed = None
        self.nand = {}
        self.extracted = None
        self.m12 = None
        self.output = []
        self.timers = []

    def log(self, text):
        self.log_file.write(time.strftime("%H:%M:%S ") + text + "\n")
        self.log_file.flush()

    def say(self, text):
        self.output.append(text)

    def later(self, seconds, action):
        self.timers.append((time.time() + seconds, action))

    def power_on(self):
        self.log("powered on")
        self.env = {}
        self.mode = "starting"
        self.sf_probed = False
        self.ubi_part = None
        self.network = None
        self.timers = []
        self.later(0.5, self.start_uboot)

    # ---- U-Boot ----

    def start_uboot(self):
        self.mode = "autoboot"
        self.say(BANNER)
        self.later(5, self.boot_from_nand)

    def boot_from_nand(self):
        if self.mode != "autoboot":
            return
        if self.nand.get("nand-linux", {}).get("kernel") and self.nand.get("nand-device-tree", {}).get("dtb"):
            self.log("autoboot: booting Linux from NAND")
            self.boot_linux()
        else:
            self.log("autoboot: no kernel in NAND")
            self.mode = "uboot"
            self.say("** No kernel in NAND **\r\n" + UBOOT_PROMPT)

    def tftp_path(self, name):
        path = os.path.normpath(os.path.join(self.tftp_root, name))
        if path.startswith(self.tftp_root + os.sep) and os.path.isfile(path):
            return path
        return None

    def tftp_load(self, name):
        server, address = self.env.get("serverip", ""), self.env.get("ipaddr", "")
        if not reachable(address, self.env.get("netmask", ""), server):
            return None, "TFTP from server %s; our IP address is %s\r\nRetry count exceeded; starting again\r\n" % (server, address)
        path = self.tftp_path(name)
        if path is None:
            self.log("tftp: %s not found" % name)
            return None, "Filename '%s'.\r\nTFTP error: 'File not found or No Access' (1)\r\nNot retrying...\r\n" % name
        with open(path, "rb") as f:
            data = f.read()
        self.log("tftp: took %s (%d bytes)" % (name, len(data)))
        return data, ("Using ethernet@e000b000 device\r\nTFTP from server %s; our IP address is %s\r\nFilename '%s'.\r\n"
                      "Loading: ##################\r\ndone\r\nBytes transferred = %d (%x hex)\r\n" % (server, address, name, len(data), len(data)))

    def uboot(self, line):
        line = re.sub(r"\$\{(\w+)\}", lambda m: self.env.get(m.group(1), ""), line)
        words = line.split()
        if not words:
            return ""
        command, arguments = words[0], words[1:]
        if command == "setenv" and arguments:
            if len(arguments) > 1:
                self.env[arguments[0]] = " ".join(arguments[1:])
            else:
                self.env.pop(arguments[0], None)
            return ""
        if command == "mw.b" and len(arguments) == 3:
            start, value, count = (int(a, 16) for a in arguments)
            self.memory[start - LOAD_ADDRESS:start - LOAD_ADDRESS + count] = bytes([value]) * count
            return ""
        if command == "ping" and arguments:
            if reachable(self.env.get("ipaddr", ""), self.env.get("netmask", ""), arguments[0]):
                return "Using ethernet@e000b000 device\r\nhost %s is alive\r\n" % arguments[0]
            return "Using ethernet@e000b000 device\r\n\r\nping failed; host %s is not alive\r\n" % arguments[0]
        if command == "tftp" and len(arguments) == 2:
            data, text = self.tftp_load(arguments[1])
            if data is not None:
                start = int(arguments[0], 16) - LOAD_ADDRESS
                self.memory[start:start + len(data)] = data
                self.env["filesize"] = "%x" % len(data)
                self.loaded = (arguments[1], data)
            return text
        if command == "sf" and arguments:
            return self.sf(arguments)
        if command == "nand" and len(arguments) == 2 and arguments[0] == "erase.part":
            if arguments[1] not in NAND_PARTITIONS:
                return "Partition %s not found!\r\n" % arguments[1]
            self.nand[arguments[1]] = {}
            self.log("nand: erased %s" % arguments[1])
            offset, size = NAND_PARTITIONS[arguments[1]]
            return "\r\nNAND erase.part: device 0 offset 0x%x, size 0x%x\r\nErasing at 0x%x -- 100%% complete.\r\nOK\r\n" % (offset, size, offset + size - 0x20000)
        if command == "ubi" and arguments:
            return self.ubi(arguments)
        if command == "run" and arguments == ["jtagboot"]:
            for variable in ("kernel_image", "ramdisk_image", "devicetree_image"):
                data, text = self.tftp_load(self.env.get(variable, ""))
                if data is None:
                    return text
            self.log("run jtagboot: booting Linux")
            self.boot_linux()
            return None
        return "Unknown command '%s' - try 'help'\r\n" % command

    def sf(self, arguments):
        if arguments[0] == "probe":
            self.sf_probed = True
            return "SF: Detected W25Q128 with page size 256 Bytes, erase size 4 KiB, total 16 MiB\r\n"
        if not self.sf_probed:
            return "No SPI flash selected. Please run `sf probe'\r\n"
        if arguments[0] == "erase" and len(arguments) == 3:
            self.flashed = None
            self.log("sf: erased %s bytes at %s" % (int(arguments[2], 16), arguments[1]))
            return "SF: Successfully erased %d bytes @ %s\r\n" % (int(arguments[2], 16), arguments[1])
        if arguments[0] == "write" and len(arguments) == 4 and self.loaded:
            name, data = self.loaded
            start = int(arguments[1], 16) - LOAD_ADDRESS
            self.flashed = bytes(self.memory[start:start + len(data)])
            self.log("sf: flashed boot image %s (%d bytes), FPGA version %s" % (name, len(data), version(self.flashed)))
            return "SF: program success %d bytes @ %s\r\n" % (int(arguments[3], 16), arguments[2])
        return "Usage: sf probe | erase | write\r\n"

    def ubi(self, arguments):
        if arguments[0] == "part" and len(arguments) == 2:
            if arguments[1] not in NAND_PARTITIONS:
                return "Partition %s not found!\r\n" % arguments[1]
            self.ubi_part = arguments[1]
            self.nand.setdefault(arguments[1], {})
            return "UBI: attaching mtd1 to ubi0\r\nUBI: attached mtd1 (name \"%s\")\r\n" % arguments[1]
        if self.ubi_part is None:
            return "Error, no UBI device/partition selected!\r\n"
        volumes = self.nand[self.ubi_part]
        if arguments[0] == "create" and len(arguments) == 2:
            volumes[arguments[1]] = None
            return "Creating dynamic volume %s of size 1048576\r\n" % arguments[1]
        if arguments[0] == "write" and len(arguments) == 4 and self.loaded:
            if arguments[2] not in volumes:
                return "Volume %s not found!\r\n" % arguments[2]
            size = int(arguments[3], 16)
            volumes[arguments[2]] = self.loaded[0]
            self.log("ubi: wrote %s (%d bytes) to volume %s of %s" % (self.loaded[0], size, arguments[2], self.ubi_part))
            return "%d bytes written to volume %s\r\n" % (size, arguments[2])
        return "Usage: ubi part | create | write\r\n"

    # ---- Linux ----

    def boot_linux(self):
        self.mode = "booting"
        self.say("## Booting kernel ...\r\nStarting kernel ...\r\n\r\nBooting Linux on physical CPU 0x0\r\n"
                 "Linux version 3.18.0-xilinx (zx3-starter)\r\nFreeing unused kernel memory: 216K\r\n")
        self.later(1, self.login_prompt)

    def login_prompt(self):
        self.mode = "login"
        self.say("\r\nzynq-zx3-starter login: ")

    def real(self, path):
        if path.startswith("~"):
            path = "/root" + path[1:]
        virtual = posixpath.normpath(posixpath.join(self.cwd, path))
        return virtual, os.path.join(self.fs, virtual.lstrip("/"))

    def shell_prompt(self):
        return "root@zynq-zx3-starter:%s# " % ("~" if self.cwd == "/root" else self.cwd)

    def shell(self, command):
        try:
            words = shlex.split(command)
        except ValueError:
            return "-sh: syntax error: unterminated quoted string\r\n"
        if not words:
            return ""
        if words[-2:] == [">", "/dev/null"]:
            words = words[:-2]
        name, arguments = words[0], words[1:]
        if name == "cd":
            virtual, path = self.real(arguments[0] if arguments else "~")
            if not os.path.isdir(path):
                return "-sh: cd: can't cd to %s: No such file or directory\r\n" % arguments[0]
            self.cwd = virtual
            return ""
        if name == "echo":
            if len(arguments) >= 2 and arguments[-2] in (">", ">|"):
                with open(self.real(arguments[-1])[1], "w") as f:
                    f.write(" ".join(arguments[:-2]) + "\n")
                self.log("echo: wrote %s" % arguments[-1])
                return ""
            return " ".join(arguments) + "\r\n"
        if name == "/etc/init.d/networking" and arguments == ["stop"]:
            self.network = None
            return "Deconfiguring network interfaces... done.\r\n"
        if name == "/etc/init.d/networking" and arguments == ["start"]:
            return self.networking_start()
        if name == "tftp":
            return self.busybox_tftp(arguments)
        if name in ("ubiformat", "ubiupdatevol"):
            return self.ubi_tool(name, arguments)
        if name == "ubiattach":
            return "UBI device number 0, total 1000 LEBs (126976000 bytes, 121.1 MiB)\r\n"
        if name in ("ubidetach", "mount", "sed", "sync"):
            return ""
        if name == "mkdir" and arguments:
            path = self.real(arguments[0])[1]
            if os.path.exists(path):
                return "mkdir: can't create directory '%s': File exists\r\n" % arguments[0]
            os.makedirs(path)
            return ""
        if name == "tar" and len(arguments) == 4 and arguments[2] == "-C":
            return self.tar(arguments[1], arguments[3])
        if name in ("./install_m12.sh", "./use_default_db.sh"):
            if not os.path.isfile(self.real(name)[1]):
                return "-sh: %s: not found\r\n" % name
            if name == "./install_m12.sh":
                self.m12 = self.extracted
                self.log("installed M12 package %s, version %s" % self.m12)
            else:
                self.log("default database set")
            return ""
        if name == "rm" and len(arguments) == 2 and arguments[0] == "-rf":
            shutil.rmtree(self.real(arguments[1])[1], ignore_errors=True)
            return ""
        if name == "reboot":
            self.log("reboot")
            shutil.rmtree(os.path.join(self.fs, "tmp"))
            os.makedirs(os.path.join(self.fs, "tmp"))
            self.say("The system is going down NOW!\r\nRequesting system reboot\r\nreboot: Restarting system\r\n")
            self.power_on()
            return None
        return "-sh: %s: not found\r\n" % name

    def networking_start(self):
        try:
            with open(os.path.join(self.fs, "etc/network/interfaces")) as f:
                settings = dict(line.split(None, 1) for line in f.read().splitlines() if len(line.split(None, 1)) == 2)
        except OSError:
            settings = {}
        self.network = (settings.get("address", "").strip(), settings.get("netmask", "").strip())
        self.log("network up: address %s netmask %s" % self.network)
        if self.m12 and self.flashed:
            fpga, elf = version(self.flashed), self.m12[1]
            self.later(3, lambda: self.say("\r\nFPGA version is %s\r\n+This is version %s\r\nState change: Idle to Acquiring\r\n" % (fpga, elf)))
        return "Configuring network interfaces... done.\r\n"

    def busybox_tftp(self, arguments):
        if len(arguments) != 4 or arguments[:2] != ["-g", "-r"]:
            return "BusyBox v1.24.1 multi-call binary.\r\n\r\nUsage: tftp [OPTIONS] HOST [PORT]\r\n"
        remote, server = arguments[2], arguments[3]
        if self.network is None or not reachable(self.network[0], self.network[1], server):
            self.log("tftp: %s unreachable" % server)
            return "tftp: sendto: Network is unreachable\r\n"
        path = self.tftp_path(remote)
        if path is None:
            return "tftp: server error: (1) File not found\r\n"
        shutil.copyfile(path, self.real(posixpath.basename(remote))[1])
        self.log("tftp: took %s (%d bytes)" % (remote, os.path.getsize(path)))
        return ""

    def ubi_tool(self, name, arguments):
        image = arguments[-1]
        if not os.path.isfile(self.real(image)[1]):
            return "%s: error!: cannot open \"%s\"\r\n" % (name, image)
        self.log("%s: wrote %s to %s" % (name, image, arguments[0]))
        return ""

    def tar(self, archive, destination):
        path, target = self.real(archive)[1], self.real(destination)[1]
        try:
            with tarfile.open(path, "r:gz") as package:
                names = package.getnames()
                package.extractall(target, filter="data")
        except (OSError, tarfile.TarError) as error:
            return "tar: %s: %s\r\n" % (archive, error)
        with open(path, "rb") as f:
            self.extracted = (archive, version(f.read()))
        self.log("tar: extracted %s into %s" % (archive, destination))
        return "".join(n + "\r\n" for n in names)

    # ---- the console ----

    def receive(self, line):
        self.log("< " + line)
        if self.mode == "autoboot":
            if line.strip() == "velvavio":
                self.mode = "uboot"
                self.say("\r\n" + UBOOT_PROMPT)
            return
        if self.mode == "uboot":
            self.say(line + "\r\n")
            text = self.uboot(line)
            if text is not None:
                self.say(text + UBOOT_PROMPT)
        elif self.mode == "login":
            if line.strip() == "root":
                self.mode, self.cwd, self.partial = "shell", "/root", ""
                self.say(line + "\r\n" + self.shell_prompt())
            else:
                self.say(line + "\r\nLogin incorrect\r\nzynq-zx3-starter login: ")
        elif self.mode == "shell":
            command = self.partial + line
            if command.count('"') % 2:
                self.partial = command + "\n"
                self.say(line + "\r\n> ")
                return
            self.partial = ""
            self.say(line + "\r\n")
            text = self.shell(command)
            if text is not None:
                self.say(text + self.shell_prompt())

    def run(self, link):
        master, slave = pty.openpty()
        tty.setraw(slave)
        if os.path.lexists(link):
            os.remove(link)
        os.symlink(os.ttyname(slave), link)
        os.close(slave)
        self.log("waiting on %s (%s)" % (link, os.readlink(link)))
        poller = select.poll()
        poller.register(master, select.POLLIN)
        port_open, pending = False, b""
        while True:
            events = dict(poller.poll(50)).get(master, 0)
            if events & select.POLLHUP:
                if port_open:
                    port_open, pending = False, b""
                    self.log("port closed: powered off")
                time.sleep(0.05)
                continue
            if not port_open:
                port_open = True
                self.power_on()
            if events & select.POLLIN:
                pending += os.read(master, 4096)
                while b"\n" in pending:
                    line, pending = pending.split(b"\n", 1)
                    self.receive(line.decode("latin-1").rstrip("\r"))
            for due, action in [t for t in self.timers if t[0] <= time.time()]:
                self.timers.remove((due, action))
                action()
            if self.output:
                os.write(master, "".join(self.output).encode("latin-1"))
                self.output = []


if __name__ == "__main__":
    if len(sys.argv) != 4:
        sys.exit(__doc__)
    os.makedirs(sys.argv[3], exist_ok=True)
    Camera(sys.argv[2], sys.argv[3]).run(sys.argv[1])
