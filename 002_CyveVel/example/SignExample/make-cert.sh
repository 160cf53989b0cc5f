#!/usr/bin/env bash
# Makes a self-signed test certificate for cSign in folder $1 with password $2 (default segredo):
# cert.pfx (key and certificate, in the PKCS#12 ciphers Mono reads), cert.cer (certificate only)
# and CertAntigo.sql, an "old" certificate table (SQLite dialect) for ActDB to move the
# certificate from. Nothing here is committed: run it for each try.
set -euo pipefail
dir=$1; pwd=${2:-segredo}
mkdir -p "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$dir/key.pem" -out "$dir/cert.cer" -days 3650 \
  -subj "/CN=Empresa Teste Lda/O=ObbeRix/C=PT" 2>/dev/null
openssl pkcs12 -export -in "$dir/cert.cer" -inkey "$dir/key.pem" -out "$dir/cert.pfx" -passout "pass:$pwd" \
  -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
rm -f "$dir/key.pem"
hex=$(od -An -tx1 -v "$dir/cert.pfx" | tr -d ' \n')
cat > "$dir/CertAntigo.sql" <<SQL
create table if not exists CertAntigo (Certificado varbinary, Password varchar(50), Motivo varchar(100), Local varchar(100));
delete from CertAntigo;
insert into CertAntigo values (X'$hex', '$pwd', 'Faturação', 'Lisboa');
SQL
