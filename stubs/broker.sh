#!/usr/bin/env bash
# Stand-in for the IoT platform's MQTT broker, which is not rebuilt here: Debian's mosquitto on 127.0.0.1,
# TLS 1.2 on port 1883 with a certificate for *.iot-as-mqtt.cn-shanghai.aliyuncs.com made now by a CA that is
# trusted only for this run (Mono's store under a scratch HOME), and plain MQTT on port 1884 for local
# publishers such as mosquitto_pub. It runs COMMAND with each "<product key>.iot-as-mqtt.cn-shanghai.aliyuncs.com"
# pointed at 127.0.0.1 (for COMMAND only), and stops the broker when COMMAND ends. A broker that exits or is
# killed (pkill -x mosquitto) is started again.
#   usage: stubs/broker.sh "PRODUCT_KEY [PRODUCT_KEY ...]" COMMAND [ARGS ...]
# COMMAND sees BROKER_PID_FILE (the running broker's pid), BROKER_LOG (the broker's log), and STUB_CERT and
# STUB_KEY: the run's server certificate, also for *.adserver.example, and its key, for stubs/adservice.py.
set -euo pipefail
[ $# -ge 2 ] || { sed -n 's/^#   usage: //p' "$0" >&2; exit 2; }
keys=$1
shift
domain=iot-as-mqtt.cn-shanghai.aliyuncs.com
scratch=$(mktemp -d)
supervisor=
cleanup() {
  [ -z "$supervisor" ] || kill "$supervisor" 2>/dev/null || true
  [ ! -s "$scratch/mosquitto.pid" ] || kill "$(cat "$scratch/mosquitto.pid")" 2>/dev/null || true
  rm -rf "$scratch"
}
trap cleanup EXIT

cd "$scratch"
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=Broker stand-in CA" -keyout ca.key -out ca.crt 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=*.$domain" -keyout server.key -out server.csr 2>/dev/null
printf 'subjectAltName=DNS:*.%s,DNS:*.adserver.example\nbasicConstraints=CA:FALSE\n' "$domain" > server.ext
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 2 -extfile server.ext -out server.crt 2>/dev/null
HOME=$scratch cert-sync --quiet --user ca.crt >/dev/null
cat > mosquitto.conf <<CONF
user root
per_listener_settings false
allow_anonymous true
log_dest file $scratch/mosquitto.log
log_type all
listener 1883 127.0.0.1
certfile $scratch/server.crt
keyfile $scratch/server.key
tls_version tlsv1.2
listener 1884 127.0.0.1
CONF
cp /etc/hosts hosts
for key in $keys; do
  echo "127.0.0.1 $key.$domain" >> hosts
done
cd - >/dev/null

(
  while :; do
    mosquitto -c "$scratch/mosquitto.conf" 2>>"$scratch/mosquitto.log" &
    echo $! > "$scratch/mosquitto.pid"
    wait $! 2>/dev/null || true
    sleep 0.5
  done
) &
supervisor=$!
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/1884) 2>/dev/null && break
  sleep 0.2
done

export BROKER_PID_FILE=$scratch/mosquitto.pid BROKER_LOG=$scratch/mosquitto.log
export STUB_CERT=$scratch/server.crt STUB_KEY=$scratch/server.key
export NUGET_PACKAGES=${NUGET_PACKAGES:-$HOME/.nuget/packages} HOME=$scratch
unset XDG_CONFIG_HOME
unshare -m sh -c 'mount --bind "$0" /etc/hosts && exec "$@"' "$scratch/hosts" "$@"
