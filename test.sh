#!/usr/bin/env bash
# Builds everything and runs all tests. Starts the services the tests use on 127.0.0.1:
# PostgreSQL (database edtest) and an sshd of its own on port 2222 (user edssh).
set -euo pipefail
cd "$(dirname "$0")"

# PostgreSQL: the newest installed cluster, a role and a database for the tests.
pgv=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$pgv main" || pg_createcluster "$pgv" main >/dev/null
pg_ctlcluster "$pgv" main status >/dev/null 2>&1 || pg_ctlcluster "$pgv" main start
pgq() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(pgq "select 1 from pg_roles where rolname='edtest'")" = 1 ] || pgq "create role edtest login password 'edtest'"
[ "$(pgq "select 1 from pg_database where datname='edtest'")" = 1 ] || pgq "create database edtest owner edtest"
export ED_TEST_PG="Host=127.0.0.1;Port=5432;Database=edtest;Username=edtest;Password=edtest"

# sshd: its own config, an RSA host key, test keys (RSA and DSA, PEM, with and without a
# passphrase) and a user with a password.
d=/tmp/program-sshd
mkdir -p "$d" /run/sshd
id edssh >/dev/null 2>&1 || useradd -m -s /bin/bash edssh
echo 'edssh:edssh-pass' | chpasswd
[ -f "$d/host_rsa" ] || ssh-keygen -q -t rsa -b 2048 -m PEM -N '' -f "$d/host_rsa"
for k in "rsa rsa ''" "dsa dsa ''" "rsa rsa_pass secret" "dsa dsa_pass secret"; do
  set -- $k
  [ -f "$d/id_$2" ] || eval ssh-keygen -q -t "$1" -m PEM -N "$3" -f "$d/id_$2"
done
cat "$d"/id_*.pub > "$d/authorized_keys"
cat > "$d/sshd_config" <<CONF
Port 2222
ListenAddress 127.0.0.1
HostKey $d/host_rsa
HostKeyAlgorithms +ssh-rsa
PubkeyAcceptedAlgorithms +ssh-rsa,ssh-dss
UsePAM yes
PasswordAuthentication yes
KbdInteractiveAuthentication yes
AuthorizedKeysFile $d/authorized_keys
StrictModes no
AllowTcpForwarding yes
RekeyLimit 256K
PidFile $d/sshd.pid
CONF
[ -f "$d/sshd.pid" ] && kill "$(cat "$d/sshd.pid")" 2>/dev/null && sleep 0.5 || true
/usr/sbin/sshd -f "$d/sshd_config"
export ED_TEST_SSH_HOST=127.0.0.1 ED_TEST_SSH_PORT=2222 ED_TEST_SSH_USER=edssh ED_TEST_SSH_PASSWORD=edssh-pass ED_TEST_SSH_KEYS="$d"

dotnet build Program.slnx -nologo -v q
out=$(mktemp)
set +e
xvfb-run -a dotnet test Program.slnx --no-build -nologo 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
set -e
awk '/Failed:.*Passed:/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) } }
     END { print "tests: " p+0 " passed, " f+0 " failed" }' "$out"
rm -f "$out"
exit $rc
