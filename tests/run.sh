#!/usr/bin/env bash
# Builds and runs the tests: starts vsftpd on 127.0.0.1:21 with a test account for the upload test (as root),
# then runs dotnet test under xvfb-run, and stops the server.
set -eu
cd "$(dirname "$0")/.."
ftp=/tmp/minipk-ftp
mkdir -p "$ftp/upload"
id minipkftp >/dev/null 2>&1 || useradd -d "$ftp" -s /bin/sh minipkftp
echo 'minipkftp:minipk-test' | chpasswd
chown minipkftp "$ftp/upload"
cat > "$ftp.conf" <<CONF
listen=YES
listen_address=127.0.0.1
anonymous_enable=NO
local_enable=YES
write_enable=YES
connect_from_port_20=NO
pasv_enable=NO
seccomp_sandbox=NO
pam_service_name=vsftpd
secure_chroot_dir=/var/run/vsftpd/empty
background=YES
CONF
mkdir -p /var/run/vsftpd/empty
pkill -f "vsftpd $ftp.conf" || true
vsftpd "$ftp.conf"
trap 'pkill -f "vsftpd $ftp.conf" || true' EXIT
xvfb-run -a dotnet test tests/Tests.csproj "$@"
