#!/usr/bin/env bash
# Substituto (stand-in) do certificado A1 do usuário no repositório do Windows: cria um
# certificado de teste autoassinado e o instala, com a chave privada, no repositório
# CurrentUser do Mono ("My", e "MY" como link), confiável para Find(..., validOnly: true).
# Rodar de novo não instala um segundo.
set -euo pipefail

ASSUNTO="/CN=MUNFSeInterop Teste/O=DalraLin/C=BR"
SENHA=teste
MONO_CERTS="$HOME/.config/.mono/certs"

if [[ "$(certmgr -list -c My 2>/dev/null)" == *"CN=MUNFSeInterop Teste"* ]]; then
    echo "Certificado de teste já instalado."
    exit 0
fi

tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT

openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "$ASSUNTO" \
    -keyout "$tmp/chave.pem" -out "$tmp/cert.pem" \
    -addext basicConstraints=critical,CA:TRUE \
    -addext keyUsage=critical,digitalSignature,keyCertSign 2>/dev/null
openssl pkcs12 -export -inkey "$tmp/chave.pem" -in "$tmp/cert.pem" -out "$tmp/cert.pfx" \
    -passout "pass:$SENHA" -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1

certmgr -add -c -p "$SENHA" My "$tmp/cert.pfx"
certmgr -importKey -c -p "$SENHA" My "$tmp/cert.pfx"

# No Windows "MY" e StoreName.My são o mesmo repositório; no Mono os nomes diferem na caixa
[ -e "$MONO_CERTS/MY" ] || ln -s My "$MONO_CERTS/MY"

# Verify() do Mono confia nos PEM chamados <hash>.0 desta pasta
mkdir -p "$HOME/.config/.mono/new-certs/Trust"
cp "$tmp/cert.pem" "$HOME/.config/.mono/new-certs/Trust/$(openssl x509 -hash -noout -in "$tmp/cert.pem").0"

echo "Certificado de teste instalado."
