# Stand-in for the cloud service: points BeltaLin.cs's host names at 127.0.0.1 and makes the stand-in's certificate trusted. Run as root: bash stubs/Cloud/setup.sh
set -e
cd "$(dirname "$0")"
hosts="auth.api.example token.api.example token-qa.api.example gateway.api.example gateway-qa.api.example register.api.example register-qa.api.example"
for h in $hosts; do
    grep -qxF "127.0.0.1 $h" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done
mkdir -p certs
cd certs
if [ ! -f server.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Cloud stand-in CA" -keyout ca.key -out ca.crt
    openssl req -newkey rsa:2048 -nodes -subj "/CN=api.example" -keyout server.key -out server.csr
    echo "subjectAltName=DNS:localhost,IP:127.0.0.1$(printf ',DNS:%s' $hosts)" > san.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile san.ext -out server.crt
fi
cp ca.crt /usr/local/share/ca-certificates/cloud-stand-in-$(sha256sum ca.crt | cut -c1-16).crt
update-ca-certificates
